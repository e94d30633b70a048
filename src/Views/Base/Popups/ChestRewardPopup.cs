/*
 * Timed chest reward popup. TryOpen stores the lifetime, anchor widget, arrow offset and camera
 * offset in static fields, then opens the popup with the chest index. Start sizes and places the
 * container from those fields, Update closes the popup once the lifetime runs out, and any press
 * closes it sooner. Because the fields are static, a later TryOpen replaces the values that every
 * instance reads.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Popups
{
    public class ChestRewardPopup : Common.Popup<ChestRewardPopupContext>
    {
        public UIWidget Container;
        public UIWidget Arrow;

        /// <summary>
        /// Lower bound for the container width computed in Start.
        /// </summary>
        public int MinWidth = 400;

        public override PopupType Type
        {
            get
            {
                return PopupType.ChestRewardPopup;
            }
        }

        private static float _lifeTime;
        private static UIWidget _widget;
        private static int _offset;
        private static Vector3 _cameraOffset;

        public static void TryOpen(float lifeTime, UIWidget widget, int offset, int index, Vector2 cameraOffset)
        {
            _lifeTime = lifeTime;
            _widget = widget;
            _offset = offset;
            // The Vector2 argument converts implicitly to a Vector3 with a z of 0.
            _cameraOffset = cameraOffset;

            AppViewModel.Popups.Open(PopupType.ChestRewardPopup, new ChestRewardPopupContext.State { ChestIndex = index });
        }

        public static void TryClose()
        {
            AppViewModel.Popups.Close(PopupType.ChestRewardPopup);
        }

        public void Start()
        {
            if (Container == null)
            {
                return;
            }

            // Widget width plus |offset| on each side, raised to MinWidth if smaller; a width of
            // 200 with offset -50 gives 300, which becomes 400, while offset 150 gives 500.
            var widgetWidth = Math.Abs(_offset) * 2 + _widget.width;

            if (widgetWidth < MinWidth)
            {
                widgetWidth = MinWidth;
            }

            Container.width = widgetWidth;

            // Half the widget's world-space height, taken from its bottom-left and top-left
            // corners.
            var heightWidget = Math.Abs(_widget.worldCorners[1].y - _widget.worldCorners[0].y) / 2;

            var position = _widget.transform.position + _cameraOffset;
            // x is zeroed, so the container sits at world x 0 whatever the widget's x; only y and
            // z follow the widget and camera offset.
            position.x = 0;

            position.y = position.y + heightWidget;

            Container.transform.position = position;

            if (Arrow != null)
            {
                // The arrow is shifted sideways by the same offset that widened the container, so
                // it stays inside the extra width.
                Arrow.transform.localPosition = new Vector3(_offset, 0, 0);
            }
        }

        public void Update()
        {
            _lifeTime -= Time.deltaTime;

            // After the lifetime runs out, OnClose is called again on every frame for as long as
            // this Update keeps running.
            if (_lifeTime <= 0 )
            {
                Context.OnClose();
            }   
        }

        public void OnPress(bool isPressed)
        {
            // The popup closes when the press goes down; the call for the release, with false, is
            // ignored.
            if (isPressed)
            {
                Context.OnClose();
            }
        }
    }
}
