/*
 * Keeps the map camera within a square bound after each drag. When a drag ends, the camera
 * position is checked against a limit scaled by the current cell size; if it lies outside, the
 * camera is tweened back onto the edge.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    public class GlobalMapDragScrollView : DragHandler
    {
        #region Public
        public int MaxMapPosition = 100 * 1000;
        #endregion

        protected void OnEnable()
        {
            if (DragCamera)
            {
                DragCamera.OnCameraDragFinished +=CameraDragFinished;
            }
        }

        protected void OnDisable()
        {
            if (DragCamera)
            {
                DragCamera.OnCameraDragFinished -= CameraDragFinished;
            }
        }

        public void CameraDragFinished()
        {
            int cellSize;
            if (AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Normal)
            {
                cellSize = GlobalMapUtils.CellSize;
            }
            else
            {
                cellSize = GlobalMapUtils.MapTowerCellSize;
            }

            // The limit is a cell count times the cell size; with the default of 100000 and a cell
            // size of 10, it is 1,000,000 units on each axis.
            int maxPos = MaxMapPosition * cellSize;

            Vector3 pos = DragCamera.transform.localPosition;
            if (Mathf.Abs(pos.x) > maxPos || Mathf.Abs(pos.y) > maxPos)
            {
                ConstrainToMaxPos(maxPos, pos);
            }
        }

        public void ConstrainToMaxPos(float maxPosition,Vector3 curPosition)
        {
            if (!DragCamera)
            {
                return;   
            }

            float signX = Mathf.Sign(curPosition.x);
            float signY = Mathf.Sign(curPosition.y);

            // Each axis is clamped on its own, keeping its sign and leaving z unchanged. For
            // example, (1,200,000, -50) with a limit of 1,000,000 moves to (1,000,000, -50).
            var newPos = new Vector3(Mathf.Min(Mathf.Abs(curPosition.x),maxPosition) * signX,
                Mathf.Min(Mathf.Abs(curPosition.y), maxPosition) * signY,
                curPosition.z);
            DragCamera.MoveCameraWithTweener(newPos, null);
        }
    }
}
