/*
 * Highlights one on-screen element during a wizard step: a selection frame is fitted over a target
 * widget, or placed at a given position when there is none, and a shade is anchored around that
 * frame. The target is kept in a static field, so SetTarget can be called before the popup opens,
 * and OnOpened applies it. Position and scale are stored only on a live instance. Opening also may
 * start a timer that enables the collider click handler after a delay. Closing clears the static
 * target and instance.
 */
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Popups
{
    public class WizardPopup : Popup<WizardPopupContextStub<Controls.Wizard.WizardStepUIState>>
    {
        public UIWidget SelectedArea;
        public UITexture Shade;
        public Controls.Wizard.Clients.WizardPopupClickHandler ColliderClickHandler;

        /// <summary>
        /// Delay in seconds before DelayCall enables ColliderClickHandler.
        /// </summary>
        private const int MaxTimerDuration = 5;

        private static WizardPopup _instance;
        private static GameObject _target;
        private Vector3 _position;
        private float _scale;


        private Coroutine _runningCoroutine;

        public override PopupType Type { get { return PopupType.WizardPopup; } }

        public static void SetTarget(GameObject target, Vector3 position, float scale = 1f)
        {
            // The target is stored even without an open popup, so OnOpened can still use it.
            _target = target;
            if(_instance == null)
            {
                return;
            }

            _instance._position = position;
            _instance._scale = scale;
            _instance.HandleTarget();
        }

        /// <summary>
        /// Opens the popup for the running wizard's step and points it at the helper's widget, or at
        /// its position when it has none; does nothing while no wizard runs.
        /// </summary>
        public static void TryOpen(Controls.Wizard.WizardActiveElementHelper helper)
        {
            if (!ViewModel.Base.Controls.Wizard.WizardManager.Wizards.IsActive)
            {
                return;
            }

            // The popup is opened before SetTarget is called, so position and scale reach an
            // instance if one is registered by then.
            AppViewModel.Wizard.OpenPopup(true);
            SetTarget(helper.SelectionAreaParent != null ? helper.SelectionAreaParent.gameObject : null, helper.SelectionPosition, helper.Scale);
        }

        protected override void OnOpened()
        {
            // The instance must be set before HandleTarget, because HandleTarget reads
            // _instance._scale and _instance._position.
            _instance = this;
            _instance.HandleTarget();

            base.OnOpened();

            _instance.HandleAssistantActivity();
        }

        protected override void OnClosed()
        {
            // Clearing both statics makes later SetTarget calls only store the target until the
            // next open.
            _target = null;
            _instance = null;

            base.OnClosed();
        }

        private void HandleTarget()
        {
            UIWidget widget = null;
            if(_target != null)
            {
                widget = _target.GetComponent<UIWidget>();
            }

            // With no widget on the target, the frame keeps a 200 by 200 size.
            var widgetWidth = 200;
            var widgetHeight = 200;
            if(widget != null)
            {
                widgetWidth = widget.width;
                widgetHeight = widget.height;
            }
            else if(_instance._scale > 0f)
            {
                // Position is divided by scale only when scale is positive, which skips a division
                // by zero.
                SelectedArea.transform.position = _instance._position/_instance._scale;
            }

            SelectedArea.SetDimensions(widgetWidth, widgetHeight);

            if(widget != null)
            {
                // Anchoring applies only with a widget, so the frame follows the target's
                // rectangle.
                SetPointerAnchors();
            }

            float wRation = 1f;
            float hRation = 1f;

            if(SingletonBehavior<AppViewBase>.Instance.Settings.Screen.CurrentRoowHeight > 900)
            {
                wRation = widgetHeight <= widgetWidth ? 2f : 1.3f;
            }

            if(SingletonBehavior<AppViewBase>.Instance.Settings.Screen.CurrentRootWidth > 768)
            {
                hRation = 1.3f;
            }

            // widgetWidth/2 is integer division before the multiply: a width of 200 with both
            // ratios at 1 gives 100*64 = 6400, and a width of 201 also gives 6400.
            var shadowHalfScaleToPixel = Mathf.RoundToInt(widgetWidth/2*(64*hRation));
            var shadowVertiHalfScaleToPixel = Mathf.RoundToInt(widgetHeight/2*(64*wRation));
            SetShadeAnchors(shadowHalfScaleToPixel, shadowVertiHalfScaleToPixel);
        }

        private void SetPointerAnchors()
        {
            // Left and bottom are +12 and right and top are -12, so the frame sits 12 pixels
            // inside each edge of the target, 24 smaller per dimension.
            SelectedArea.SetAnchor(_target, 12, 12, -12, -12);
            SelectedArea.ResetAndUpdateAnchors();
        }

        private void SetShadeAnchors(int w = 0, int h = 0)
        {
            // The shade reaches w/2 beyond the frame on each side horizontally and h/2 vertically,
            // for example -3200 to 3200 for w = 6400.
            Shade.SetAnchor(SelectedArea.gameObject, -1 * w / 2, -1 * h / 2, w / 2, h / 2);
            Shade.ResetAnchors();
        }

        private void HandleAssistantActivity()
        {
            if(ColliderClickHandler == null)
            {
                return;
            }

            // Any earlier timer is stopped first, so only one delayed enable runs at a time.
            StopTimerCoroutine();
            if(Context.PopupState.Value != null && Context.PopupState.Value.ShowBigAssistant)
            {
                _runningCoroutine = StartCoroutine(DelayCall());
            }
        }

        private void StopTimerCoroutine()
        {
            if(_runningCoroutine == null)
            {
                return;
            }

            StopCoroutine(_runningCoroutine);
            _runningCoroutine = null;
        }

        private System.Collections.IEnumerator DelayCall()
        {
            yield return new WaitForSeconds(MaxTimerDuration);

            // The field is read again after the wait, since the handler may have been removed in
            // the meantime.
            var handler = ColliderClickHandler;
            if(handler != null)
            {
                handler.enabled = true;
            }
        }
    }
}
