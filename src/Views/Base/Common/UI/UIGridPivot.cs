/*
 * Lays out a grid's children on cells positioned relative to a chosen pivot. Items fill along x,
 * at most maxPerLine per line, and then continue on the next line down. During play, calls made
 * before Start only raise mReposition. Start does one immediate, non-animated layout and then
 * disables the component. Each layout ends by refreshing the scrollbars of any enclosing
 * UIScrollView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    [AddComponentMenu("Braredex/Interaction/Grid Pivot")]
    public class UIGridPivot : UIGrid
    {
        public enum PivotType
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// Chooses which corner, edge or centre of the whole grid sits at the local origin.
        /// </summary>
        public PivotType Pivot;

        private bool mStarted;


        protected override void Start()
        {
            mStarted = true;
            // Smooth animation is switched off just for this first layout, so children snap into
            // place, and then restored.
            var gridState = animateSmoothly;
            animateSmoothly = false;
            Reposition();
            animateSmoothly = gridState;
            enabled = false;
        }

        //контекстное меню вызывается оно из дизайнерской версии скрипта
        [ContextMenu("Execute")]
        public override void Reposition()
        {
            // Before Start during play only the flag is set, because Start performs the layout
            // itself.
            if (Application.isPlaying && !mStarted)
            {
                mReposition = true;
                return;
            }
            mReposition = false;

            var myTrans = transform;
            var x = 0;
            var y = 0;
            var list = new List<Transform>();

            for (var i = 0; i < myTrans.childCount; ++i)
            {
                var t = myTrans.GetChild(i);

                // Null children are skipped, and inactive ones are too when hideInactive is set.
                if (t && (!hideInactive || NGUITools.GetActive(t.gameObject)))
                    list.Add(t);
            }

            if (sorting != Sorting.None) list.Sort(SortByName);

            // numRow is the number of cells in a full line minus one, and numCol is the number of
            // lines. With 7 items and maxPerLine 3, numRow is 2 and numCol is ceil(7/3) = 3.
            var numRow = list.Count - 1;
            if (maxPerLine > 0)
                numRow = list.Count > maxPerLine ? maxPerLine - 1 : list.Count - 1;

            var numCol = 1;
            if (maxPerLine > 0)
                numCol = (int)Math.Ceiling(list.Count / (double)maxPerLine);


            for (int i = 0, C = list.Count; i < C; ++i)
            {
                var t = list[i];
                if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;
                var z = t.localPosition.z;
                var pos = new Vector3(0f, 0f, z);

                switch (Pivot)
                {
                    case PivotType.TopLeft:
                    case PivotType.TopCenter:
                    case PivotType.TopRight:
                        pos.y = -cellHeight * y;
                        break;

                    case PivotType.MiddleLeft:
                    case PivotType.MiddleCenter:
                    case PivotType.MiddleRight:
                        pos.y = -cellHeight * (-numCol / 2f + y + 0.5f);
                        break;

                    case PivotType.BottomLeft:
                    case PivotType.BottomCenter:
                    case PivotType.BottomRight:
                        pos.y = -cellHeight * (y + 1 - numCol);
                        break;
                }

                switch (Pivot)
                {
                    case PivotType.TopLeft:
                    case PivotType.MiddleLeft:
                    case PivotType.BottomLeft:
                        pos.x = cellWidth * x;
                        break;

                    case PivotType.TopCenter:
                    case PivotType.MiddleCenter:
                    case PivotType.BottomCenter:
                        // With numRow 2, columns 0, 1 and 2 get x of -cellWidth, 0 and cellWidth.
                        pos.x = cellWidth * (-numRow / 2f + x);
                        break;

                    case PivotType.TopRight:
                    case PivotType.MiddleRight:
                    case PivotType.BottomRight:
                        // This right-aligns the grid, so the last column of a full line lands on
                        // the origin.
                        pos.x = cellWidth * (x - numRow);
                        break;
                }

                // Animates with SpringPosition at strength 15 during play; otherwise the position
                // is set directly.
                if (animateSmoothly && Application.isPlaying)
                    SpringPosition.Begin(t.gameObject, pos, 15f);
                else t.localPosition = pos;
                // With maxPerLine 0, x keeps growing, so every item stays on one line (numRow is
                // count - 1 and numCol is 1).
                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
            var panel = NGUITools.FindInParents<UIScrollView>(gameObject);
            if (panel != null) panel.UpdateScrollbars(true);
        }
    }
}
