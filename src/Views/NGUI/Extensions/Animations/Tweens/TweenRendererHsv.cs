/*
 * Tweens the HSV value held by a RendererHsvControl on the same GameObject, which is obtained
 * through GetOrAddComponent on first access and then cached. Value reads CurrentHsv and writes
 * through SetHsv, and OnUpdate blends from and to linearly.
 */
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Rendering;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    public class TweenRendererHsv : UITweener
    {
        public Vector3 from = new Vector3(0, 1f, 1f);
        public Vector3 to = new Vector3(0, 1f, 1f);

        private RendererHsvControl _control;
        private bool _checked;

        public Vector3 Value
        {
            get
            {
                CheckParameters();
                return _control.CurrentHsv;
            }
            
            set
            {
                CheckParameters();
                _control.SetHsv(value);
            }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // From (0, 1, 1) to (0.5, 1, 1), a factor of 0.5 gives (0.25, 1, 1).
            this.Value = Vector3.Lerp(from, to, factor);
        }

        private void CheckParameters()
        {
            // Both the getter and the setter of Value call this first, so _control is set before
            // it is used; the lookup runs once per component.
            if (_checked)
            {
                return;
            }

            _control = gameObject.GetOrAddComponent<RendererHsvControl>();
            _checked = true;
        }

        public override void SetStartToCurrentValue()
        {
            from = Value;
        }

        public override void SetEndToCurrentValue()
        {
            to = Value;
        }

        [ContextMenu("Assume value of 'From'")]
        protected void SetCurrentValueToStart()
        {
            Value = from;
        }
        
        [ContextMenu("Assume value of 'To'")]
        protected void SetCurrentValueToEnd()
        {
            Value = to;
        }
    }
}
