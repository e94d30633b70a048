/*
 * Resizes the layout widget to fit the box around its child widgets, plus Offsets, on the axes
 * ElasticWay selects. RepositionChildren joins every child's lower-left and upper-right corners,
 * each shifted by that child's local position, into _corners. It then sets the width and height
 * from that box and notifies listeners through CallOnRepostion. Children themselves are never
 * moved. The ObservableProperty attribute names Execute as the callback when Offsets or ElasticWay
 * is edited.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;

using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    /// <summary>
    /// Класс подстраивает контейнер UIWidgetContainer под размеры дочерних объектов VRUI.
    /// </summary>
    public class ElasticParent : BaseLayout
    {
        #region Обязательны поля

        /// <summary>
        /// Способы выравнивания.
        /// </summary>
        public enum Way { Vertical = 0, Horizontal, Both };

        #endregion

        #region Публичные поля

        /// <summary>
        /// Смещения объекта по x, y
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 Offsets;

        /// <summary>
        /// Вертикальное и/или горизонтальное выравнивание.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Way ElasticWay = Way.Both;
        #endregion

        #region Приватные поля

        /// <summary>
        /// Scratch box reused across calls: index 0 holds the lowest x and y, index 1 the highest.
        /// The first child overwrites whatever a previous call left here.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[2];

        #endregion

        protected override void RepositionChildren()
        {
            bool first = true;
            foreach (UIWidget child in GetChildren())
            {
                // NGUI local corners run bottom-left, top-left, top-right, bottom-right, so
                // indices 0 and 2 span the widget. Adding localPos moves them into the layout's
                // space.
                Vector3[] cornersChild = child.localCorners;
                Vector3 localPos = child.cachedTransform.localPosition;
                if (first)
                {
                    // The first child seeds the box, so the Min and Max below compare against real
                    // bounds rather than against stale or zero values.
                    _corners[0] = cornersChild[0] + localPos;
                    _corners[1] = cornersChild[2] + localPos;
                    first = false;
                }
                else
                {
                    Vector3 c1 = cornersChild[0] + localPos;
                    Vector3 c2 = cornersChild[2] + localPos;
                    _corners[0].x = Mathf.Min(c1.x, _corners[0].x);
                    _corners[0].y = Mathf.Min(c1.y, _corners[0].y);
                    _corners[1].x = Mathf.Max(c2.x, _corners[1].x);
                    _corners[1].y = Mathf.Max(c2.y, _corners[1].y);
                }
            }

            // With no children the size is left unchanged and no reposition event fires.
            if (first)
            {
                return;
            }

            // For example, children spanning x from -50 to 150 give a width of 200.
            Vector3 size = _corners[1] - _corners[0];

            int targetWidth = LayoutWidget.width;
            int targetHeight = LayoutWidget.height;

            if (ElasticWay == Way.Horizontal || ElasticWay == Way.Both)
            {
                // For example, size.x 200.6 with Offsets.x 10 floors to 210. An axis that is not
                // selected keeps the widget's current dimension.
                targetWidth = Mathf.FloorToInt(size.x + Offsets.x);
            }

            if (ElasticWay == Way.Vertical || ElasticWay == Way.Both)
            {
                targetHeight = Mathf.FloorToInt(size.y + Offsets.y);
            }

            LayoutWidget.SetDimensions(targetWidth, targetHeight);

            CallOnRepostion();
        }
    }
}
