/*
 * Places visible children in centered rows stacked downward. The top rows use the full row width
 * and later rows shrink by one item each, forming an inverted pyramid. It resizes its own widget
 * on any axis that is not anchored at both sides, resets an optional scroll view and raises
 * OnRepostion.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Layouts
{
    public class AchievementLayout : BaseLayout
    {
        public bool ShortPiramid;

        public int MaxPerLine;
        
        public UIScrollView ScrollView;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private int _maxPerLine;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private int _initPerLine;

        /// <summary>
        /// Captured in Awake so that an inspector value of zero still means "fit to width" on every
        /// reposition, even after MaxPerLine has been overwritten.
        /// </summary>
        private int _initialMaxPerLine;

        protected void Awake()
        {
            _initialMaxPerLine = MaxPerLine;
        }

#region StandartLayout methods

        protected override void RepositionChildren()
        {
            List<UIWidget> children = GetChildren().ToList();

            if (children.Count == 0)
                return;

            // A non-zero width below 3 is raised to 3. Zero counts how many items fit the layout's
            // width and falls back to at least 1.
            if (_initialMaxPerLine < 3 && _initialMaxPerLine != 0)
            {
                MaxPerLine = 3;
            }
            else if (_initialMaxPerLine == 0)
            {
                MaxPerLine = _initialMaxPerLine;
                SetMaxCountByWidth(children[0].width);
                MaxPerLine = Mathf.Max(MaxPerLine, 1);
            }

            _maxPerLine = MaxPerLine;
            _initPerLine = _maxPerLine;
            if (children.Count == 0)
                return;

            var positionCounter = 0;

            var perLineCount = new List<int>();

            var counter = 0;
            // Counter becomes 1 + 2 + ... + (max - 1), the number of items in the tapering rows.
            // For a max of 3 it is 3; for a max of 1 it is 1.
            var i = 1;

            do
            {
                counter += i;
                i++;
            } while (i < _maxPerLine);

            // This gives the number of full-width rows before the taper. With 9 children and a max
            // of 3: (9 - 3) / 3 = 2, and the remainder is 0, so it stays 2. With 10 children it
            // becomes 7 / 3 = 2, plus 1 for the remainder, so 3.
            var linesCount = (children.Count - counter)/_maxPerLine;

            if (linesCount == 1 && linesCount*_maxPerLine > counter)
                linesCount = 0;
            else if (children.Count%_maxPerLine != 0)
                linesCount++;

            // The short form keeps full rows for children / MaxPerLine lines unless exactly one
            // item is left over. With 9 children and a max of 3 this gives 3 rows and rows [3,3,3]
            // instead of [3,3,2,1].
            if (ShortPiramid)
            {
                var maxPerLine = children.Count/MaxPerLine;

                var lastRowCount = children.Count - maxPerLine*MaxPerLine;

                if (lastRowCount > 1 || lastRowCount == 0)
                    linesCount = maxPerLine;
            }

            // Adds full rows until linesCount runs out, then reduces the width by one per row. A
            // row that would overshoot is trimmed to the leftover count. With 10 children and a
            // max of 3 the rows are [3,3,3,1]; with 9 they are [3,3,2,1].
            while (_maxPerLine >= 1)
            {
                positionCounter += _maxPerLine;
                if (positionCounter > children.Count)
                {
                    perLineCount.Add(_maxPerLine++ - (positionCounter - children.Count));
                    break;
                }
                
                perLineCount.Add(_maxPerLine);
                if (positionCounter == children.Count)
                    break;

                --linesCount;
                if (linesCount <= 0)
                    _maxPerLine--;
            }

            _maxPerLine = _initPerLine;

            var w = children[0].width;
            var h = children[0].height;

            // Size assumes every child matches the first child's width and height. The height adds
            // one Gap.y per row, because each row is offset by a gap.
            var width = _maxPerLine*w + Gap.x*(_maxPerLine - 1);
            var height = perLineCount.Count*h + Gap.y*perLineCount.Count;


            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
            {
                LayoutWidget.SetDimensions((int) width, LayoutWidget.height);
            }

            if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
            {
                LayoutWidget.SetDimensions(LayoutWidget.width, (int)height);
            }

            var posy = 0f;

            var gapWasIn = true;

            var childCounter = 0;

            foreach (var mpl in perLineCount)
            {
                // Each row is centered on x = 0. For example, 2 items of width 100 with a gap of
                // 10 give width 210 and start at -105.
                width = w*mpl + (mpl - 1)*(int) Gap.x;
                var startPos = -width*0.5f;
                // posy grows before placement, so the first row's top edge sits at -Gap.y and
                // later rows go down from there.
                posy += h + (int) Gap.y;
                for (var j = 0; j < mpl; j++)
                {
                    // A gap is inserted before every item except the first in its row.
                    if (!gapWasIn)
                        startPos += (int) Gap.x;
                    gapWasIn = false;

                    if (childCounter + j >= children.Count)
                        break;
                    var currentWidget = children[childCounter + j];
                    var offset = NGUIMath.GetPivotOffset(currentWidget.pivot);
                    // The pivot offset turns the left and top edge coordinates into the widget's
                    // pivot position.
                    SetPosition(currentWidget, currentWidget.localSize.x*offset.x + startPos, currentWidget.localSize.y*offset.y - posy);
                    startPos += currentWidget.localSize.x;
                }
                gapWasIn = true;
                childCounter += mpl;
            }

            _maxPerLine = _initPerLine;

            if (ScrollView != null)
                ScrollView.ResetPosition();

            CallOnRepostion();
        }

        /// <summary>
        /// Counts items while the remaining width still exceeds one item. For width 500, item width
        /// 100 and gap 10, it steps through 110, 220, 330 and 440, giving 4.
        /// </summary>
        private void SetMaxCountByWidth(int itemWidth)
        {
            var curWidth = 0;
            while (LayoutWidget.width - curWidth > itemWidth)
            {
                curWidth += itemWidth + (int) Gap.x;
                MaxPerLine++;
            }
        }

#endregion
    }
}
