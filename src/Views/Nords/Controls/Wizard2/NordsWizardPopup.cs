/*
 * Wizard popup that places a pointer and a shade over a target object. The target, position and
 * scale are held in statics set through SetTarget, so they can be set before the popup opens and
 * are applied in OnOpened; an open instance applies them at once. The pointer is anchored to the
 * target's UIWidget at that widget's size. Without a widget, it is placed at position divided by
 * scale with a 200 by 200 size. The shade is anchored around the pointer and widened to forty
 * times its size.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Sound;
using UnityEngine;
using System;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Nords.Controls.Wizard2
{
    public class NordsWizardPopup : Popup<Assets.ViewModel.Base.Popups.WizardPopupContextStub<WizardStepUIState>>
    {
        public UIWidget Pointer;
        public UIWidget PointingShade;
        public PlaySound Player;

        private static NordsWizardPopup _instance;
        /// <summary>
        /// Shared by all instances; set by SetTarget and cleared on close.
        /// </summary>
        private static GameObject _target;

        private const int WMultiplier = 40;
        private const int HMultiplier = 40;

        private Vector3 _position;
        private float _scale;

        private static Vector3 _pendingPosition;
        /// <summary>
        /// Pending values are not cleared on close, so a later open without SetTarget starts from
        /// the last values.
        /// </summary>
        private static float _pendingScale = 1;

        public override PopupType Type
        {
            get { return PopupType.WizardPopup; }
        }

        /// <summary>
        /// While the popup is closed, target, position and scale are kept until it opens.
        /// </summary>
        public static void SetTarget(GameObject target, Vector3 position, float scale=1)
        {
            _target = target;
            _pendingPosition = position;
            _pendingScale = scale;
            if(_instance != null)
            {
                _instance._position = position;
                _instance._scale = scale;

                _instance.HandleTarget();
            }
            
        }

        protected override void OnOpened()
        {
            _instance = this;
            _position = _pendingPosition;
            _scale = _pendingScale;
            HandleTarget();
            base.OnOpened();
        }

        protected override void OnClosed()
        {
            // Clears the target and instance statics so a later open does not point at an old target.
            _target = null;
            _instance = null;

            base.OnClosed();
        }

        private void HandleTarget()
        {
            if (_target == null)
                return;

            var widget = _target.GetComponent<UIWidget>();
            // 200 by 200 is the pointer size used when the target has no UIWidget.
            var w = 200;
            var h = 200;

            if (widget != null)
            {
                w = widget.width;
                h = widget.height;
            }
            else
            {
                Pointer.SetAnchor((GameObject)null);
                // Example: position (10, 5, 0) with scale 5 puts the pointer at world (2, 1, 0);
                // _instance is set whenever the popup is open.
                Pointer.transform.position = _instance._position/_instance._scale;
            }
            
            Pointer.SetDimensions(w, h);

            if (widget != null)
                SetPointerAnchors();

            // Example: a 50 by 30 widget gives 2000 by 1200, so the shade extends 1000 and 600
            // units past the pointer on each side.
            var dw = w*WMultiplier;
            var dh = h*HMultiplier;

            SetShadeAnchors(dw, dh);
        }

        private void SetPointerAnchors()
        {
            Pointer.SetAnchor(_target, 0, 0, 0, 0);
            Pointer.ResetAndUpdateAnchors();
        }

        private void SetShadeAnchors(int w=0, int h=0)
        {
            PointingShade.SetAnchor(Pointer.gameObject, -1*w/2, -1*h/2, w/2, h/2);
            PointingShade.ResetAnchors();
        }
    }
}
