/*
 * Moves the sector camera onto a target object for a wizard step and then points the wizard popup
 * at it. In direct mode the step waits SkipFrames frames, tweens the camera so it sits over the
 * target, calls the step callback and then places the pointer. In event mode it waits for one
 * OnMovingFinished from the sector view and uses the reported object as the target. Placement
 * either hands the target's offset from the camera to NordsWizardPopup or, for clickers, adds a
 * click handler and a temporary arrow to the clicker's first child.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Nords.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
    public class WizardStepSectorMoveClient : WizardStepClient
    {
        public BehaviorType Behavior = BehaviorType.MoveDirectly;
        public int SkipFrames = 1;
        public NordsSectorView SectorView;
        public GameObject TargetObject;
        public bool TargetIsClicker;
        public bool TweenZoom;
        public float TargetZoomValue;

        private Action _callback;
        /// <summary>
        /// Arrow instance created by SetUpClicker; it is destroyed on click through ClickerHelper
        /// or by RemoveArrowWithDelay after ten seconds.
        /// </summary>
        private GameObject _arrow;

        protected void Awake()
        {
            if (SectorView == null)
                throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
        }

        protected override void RunImplementation(Action callback)
        {
            switch (Behavior)
            {
                case BehaviorType.MoveDirectly:
                    StartCoroutine(RunCallback(callback));
                    break;
                case BehaviorType.WaitForEvent:
                    _callback = callback;
                    // The handler removes itself on its first call, so each run reacts to a single
                    // finished move.
                    SectorView.OnMovingFinished += HandleExternalMoving;
                    break;
            }
        }

        /// <summary>
        /// World-space offset of the target from the camera; e.g. a target at (12, 4, 0) and a
        /// camera at (10, 1, -10) give (2, 3, 10).
        /// </summary>
        private Vector3 GetPosition()
        {
            var oldPos = SectorView.DragCamera.Camera.transform.position;
            return TargetObject.transform.position - oldPos;
        }

        private void ProcessPopupPosition()
        {
            if (TargetIsClicker == false)
            {
                // The camera's orthographic size goes in as the scale, and NordsWizardPopup
                // divides the offset by it when the target has no UIWidget.
                NordsWizardPopup.SetTarget(TargetObject, GetPosition(), SectorView.DragCamera.Camera.orthographicSize);
                return;
            }

            // The clicker is the first descendant named "Clicker", and the handlers and arrow go
            // on that clicker's first child.
            var clicker = GetChildByName(TargetObject.transform, "Clicker");
            if (clicker == null)
                return;

            var trClicker = clicker.transform.GetChild(0);
            if (trClicker == null)
                return;

            SetUpClicker(trClicker.gameObject);
        }

        private Transform GetChildByName(Transform tr, string childName)
        {
            // A direct child with the name wins; otherwise each child's subtree is searched in
            // turn and the first match found is returned.
            var child = tr.FindChild(childName);
            if (child != null)
                return child;

            foreach (Transform trChild in tr)
            {
                child = GetChildByName(trChild.transform, childName);
                if (child != null)
                    return child;
            }

            return null;
        }

        private void SetUpClicker(GameObject clicker)
        {
            var prefab = Resources.Load<GameObject>("Prefabs/Wizard/ClickerArrow");
            if (prefab == null)
                return;

            var wc = clicker.AddComponent<WizardPopupClickHandler>();
            wc.Action = (int) WizardPopupClickHandler.WizardPopupActionTypes.GoNext;

            var wcHelper = clicker.AddComponent<ClickerHelper>();

            _arrow = clicker.AddChildWithInit(prefab, null, false);
            var tr = _arrow.transform;
            tr.localScale = Vector3.one;
            // The arrow sits 100 local units above the clicker at unit scale.
            tr.localPosition = new Vector3(0, 100, 0);

            wcHelper.Target = _arrow;

            StartCoroutine(RemoveArrowWithDelay());
        }

        public class ClickerHelper : MonoBehaviour
        {
            public GameObject Target;

            public void OnClick()
            {
                if (Target != null)
                    DestroyImmediate(Target);
            }
        }

        private IEnumerator RemoveArrowWithDelay()
        {
            yield return new WaitForSeconds(10);
            DestroyImmediate(_arrow);
        }

        private IEnumerator RunCallback(Action callback)
        {
            // When the camera or target is missing, the coroutine ends without moving and without
            // calling the step callback.
            if (SectorView.DragCamera == null || TargetObject == null)
                yield break;

            // SkipFrames = 1 waits one frame; 0 moves during the coroutine's first step.
            for (int i = 0; i < SkipFrames; i++)
                yield return null;

            Move(callback);
        }

        private void HandleExternalMoving(GameObject target)
        {
            SectorView.OnMovingFinished -= HandleExternalMoving;

            // A null target ends the step without calling the callback, and the subscription is
            // already removed at this point.
            if (target == null)
                return;

            SectorView.Context.HideAllSelectors();

            TargetObject = target;
            // The step callback runs before the pointer is placed, which is the same order as in
            // Move.
            _callback();

            ProcessPopupPosition();
        }

        private void Move(Action callback)
        {
            // Converting into the camera parent's local space gives the localPosition the camera
            // needs to sit over the target; z is copied from the camera, so only x and y change.
            var position = SectorView.DragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(TargetObject.transform.position);
            position.z = SectorView.DragCamera.transform.localPosition.z;

            SectorView.DragCamera.MoveCameraWithTweener(position, () =>
            {
                callback();
                ProcessPopupPosition();
            }, TweenZoom, TargetZoomValue);
        }

        public enum BehaviorType
        {
            MoveDirectly, WaitForEvent
        }
    }
}
