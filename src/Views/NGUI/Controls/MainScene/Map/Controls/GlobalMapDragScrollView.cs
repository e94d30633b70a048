/*
 * Pulls the global map camera back inside a square limit after a drag ends. OnEnable and OnDisable
 * pair the subscription to the inherited DragCamera's drag-finished event. CameraDragFinished
 * checks the current map position, and ConstrainToMaxPos then tweens the camera to the clamped
 * point.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapDragScrollView : DragHandler
    {
        #region Fields

        public int MaxMapPosition = 100000;

        #endregion

        #region Limitation

        #region LifeCycle

        protected void OnEnable()
        {
            if (DragCamera)
            {
                DragCamera.OnCameraDragFinished += CameraDragFinished;
            }
        }

        protected void OnDisable()
        {
            if (DragCamera)
            {
                DragCamera.OnCameraDragFinished -= CameraDragFinished;
            }
        }

        #endregion

        public void CameraDragFinished()
        {
            var currentPos = SingletonBehavior<GlobalMapUtils>.Instance.CurrentController.CurrentPosition;
            // A move is triggered when either axis goes past the limit; a coordinate exactly at
            // MaxMapPosition is left alone.
            if (Mathf.Abs(currentPos.X) > MaxMapPosition || Mathf.Abs(currentPos.Y) > MaxMapPosition)
            {
                ConstrainToMaxPos(new Vector2(MaxMapPosition, MaxMapPosition), currentPos);
            }
        }

        public void ConstrainToMaxPos(Vector2 maxPosition, MapPosStruct curPosition)
        {
            if (!DragCamera)
                return;

            var signX = Mathf.Sign(curPosition.X);
            var signY = Mathf.Sign(curPosition.Y);

            // Each axis is clamped by magnitude and then given back its sign, e.g. (120000, -5000)
            // with a limit of 100000 becomes (100000, -5000).
            var point = new MapPosStruct(
                (int)(Mathf.Min(Mathf.Abs(curPosition.X), maxPosition.x) * signX),
                (int)(Mathf.Min(Mathf.Abs(curPosition.Y), maxPosition.y) * signY)
                );

            // The clamped cell position is converted to a scroll view position before tweening,
            // and no completion callback is passed.
            DragCamera.MoveCameraWithTweener(
                SingletonBehavior<GlobalMapUtils>.Instance.CurrentController.MapPosToScrollViewPosVirtual(
                    point), null);
        }

        #endregion
    }
}
