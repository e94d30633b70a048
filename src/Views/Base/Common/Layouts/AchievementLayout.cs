/*
 * Arranges the child widgets in rows that narrow toward the bottom, forming a pyramid. Full-width
 * rows come first, then rows one slot narrower each, and the last row is cut to the items left.
 * RepositionChildren first fixes the row width, then computes the row counts, then sizes the
 * layout widget. Finally it places each widget centred in its row, from the top down. Every slot
 * is assumed to be the size of the first child.
 */
namespace Assets.Views.Base.Common.Layouts
{
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    /// <summary>
    /// Класс для расположения ачивмент слотов в форме пирамиды.
    /// </summary>
    public class AchievementLayout : BaseLayout
    {
        /// <summary>
        /// When the remainder is zero or more than one, this makes the number of full-width rows
        /// equal to the number of complete rows.
        /// </summary>
        public bool ShortPiramid;

        public int MaxPerLine;

        public UIScrollView ScrollView;

        private int _maxPerLine;

        private int _initPerLine;

        /// <summary>
        /// MaxPerLine as it stood in Awake. A value of 0 means the row width is derived from the
        /// layout width on each reposition.
        /// </summary>
        private int _initialMaxPerLine;

        protected void Awake()
        {
            this._initialMaxPerLine = this.MaxPerLine;
        }

        protected override void RepositionChildren()
        {
            List<UIWidget> list = this.GetChildren().ToList();

            if (list.Count == 0)
            {
                return;
            }

            // A configured width of 1 or 2 is raised to 3. A width of 3 or more is used as
            // MaxPerLine currently holds it.
            if (this._initialMaxPerLine < 3 && this._initialMaxPerLine != 0)
            {
                // allways 3 widgets per line or more (sorry for hardcode, you can remove it)
                this.MaxPerLine = 3;
            }
            else if (this._initialMaxPerLine == 0)
            {
                this.MaxPerLine = this._initialMaxPerLine;
                this.SetMaxCountByWidth(list[0].width);
                this.MaxPerLine = Mathf.Max(1, this.MaxPerLine);
            }
                
            this._maxPerLine = this.MaxPerLine;
            this._initPerLine = this._maxPerLine;

            if (list.Count == 0)
            {
                return;
            }

            var real = 0;
            var pyramidList = new List<int>();

            // piramid calculate part
            var maxCount = 0;
            var i = 1;
            // maxCount becomes 1 + 2 + ... + (width - 1), the slots the narrowing rows can hold.
            // Width 4 gives 6; width 1 gives 1.
            do
            {
                maxCount += i;
                i++;
            } 
            while (i < this._maxPerLine);

            // Full-width rows needed for the items beyond the narrowing part. Example: 6 items at
            // width 3 gives maxCount 3 and (6 - 3) / 3 = 1, with no remainder, so height is 1.
            var height = (list.Count - maxCount) / this._maxPerLine;

            // With the sums above, this only holds for width 2, where one full row exceeds
            // maxCount 1.
            if (height == 1 && height * this._maxPerLine > maxCount)
            {
                // edge criteria
                height = 0;
            }
            else
            {
                if (list.Count % this._maxPerLine != 0)
                {
                    height++;
                }
            }

            if (this.ShortPiramid)
            {
                // allow to present short radio of pyramide
                var totalMatrixHeight = list.Count / this.MaxPerLine;
                var excess = list.Count - totalMatrixHeight * this.MaxPerLine;
                if (excess > 1 || excess == 0)
                {
                    height = totalMatrixHeight;
                }
            }

            // Emits row counts until the items run out. While height is positive, rows keep full
            // width; after that each row is one narrower, and the overflowing row is cut. The
            // example above gives rows 3, 2, 1. With 10 items at width 4, height is 2 and the rows
            // are 4, 4, 2.
            while (this._maxPerLine >= 1)
            {
                real += this._maxPerLine;
                if (real > list.Count)
                {
                    pyramidList.Add(this._maxPerLine++ - (real - list.Count));
                    break;
                }

                pyramidList.Add(this._maxPerLine);
                if (real == list.Count)
                {
                    break;
                }

                height--;
                if (height <= 0)
                {
                    this._maxPerLine--;
                }
            }

            this._maxPerLine = this._initPerLine;

            // piramid construction part
            var wWidth = list[0].width;
            var wHeight = list[0].height;

            // The layout is as wide as a full row, and as tall as one slot plus one gap per row.
            // Each dimension is only set when that axis lacks an anchor pair.
            var width = this._maxPerLine * wWidth + this.Gap.x * (this._maxPerLine - 1);
            var lHeight = pyramidList.Count * wHeight + this.Gap.y * pyramidList.Count;
            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
            {
                this.LayoutWidget.SetDimensions((int)width, this.LayoutWidget.height);
            }

            if (this.LayoutWidget.topAnchor.target == null || this.LayoutWidget.bottomAnchor.target == null)
            {
                this.LayoutWidget.SetDimensions(this.LayoutWidget.width, (int)lHeight);
            }

            var cy = 0f;
            var isFirst = true;

            var ind = 0;
            foreach (var pCount in pyramidList)
            {
                width = wWidth * pCount + (pCount - 1) * (int)this.Gap.x;
                float x = -width * 0.5f;

                // cy is advanced before placing, so it holds the current row's bottom edge
                // measured down from the top.
                cy += wHeight + (int)this.Gap.y;

                for (var j = 0; j < pCount; )
                {
                    if (!isFirst)
                    {
                        x += (int)this.Gap.x;
                    }

                    isFirst = false;

                    if (ind + j >= list.Count)
                    {
                        break;
                    }

                    var w = list[ind + j];

                    var offset = NGUIMath.GetPivotOffset(w.pivot);
                    // Converts the slot's left and bottom edges into the widget's pivot position,
                    // so any pivot lands on the same grid.
                    this.SetPosition(w, w.localSize.x * offset.x + x, w.localSize.y * offset.y - cy);
                    x += w.localSize.x;

                    j++;
                }

                isFirst = true;
                ind += pCount;
            }

            this._maxPerLine = this._initPerLine;
            if (this.ScrollView != null)
            {
                // The scroll view is reset after each placement, before OnRepostion listeners run.
                this.ScrollView.ResetPosition();
            }

            this.CallOnRepostion();
        }

        private void SetMaxCountByWidth(int itemWidth)
        {
            var totalWidth = 0;
            // Adds one slot per step while the unused width still exceeds a slot. Example: a width
            // of 500 with slots of 100 and gap 10 stops at 440 used, giving 4 per line.
            while (this.LayoutWidget.width - totalWidth > itemWidth)
            {
                totalWidth += itemWidth + (int)this.Gap.x;
                this.MaxPerLine++;
            }
        }
    }
}
