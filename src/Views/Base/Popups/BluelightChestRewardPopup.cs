/*
 * Timed popup placed beneath an anchor widget. TryOpen stores the widget and lifetime in static
 * fields and opens the popup with the black-market item id; Start then positions the container and
 * arrow from that widget, and Update counts the lifetime down until the popup closes. Because the
 * fields are static, calling TryOpen again before Start replaces the anchor, and every instance
 * shares one countdown.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Popups
{
    public class BluelightChestRewardPopup : Common.Popup<BluelightChestRewardPopupContext>
    {
        public UIWidget Container;
        public UIWidget Arrow;

        public override PopupType Type
        {
            get
            {
                return PopupType.BluelightChestRewardPopup;
            }
        }

        private static UIWidget _widget;
        private static float _lifeTime;

        public static void TryOpen(UIWidget widget, int blackMarketItemId, float lifeTime)
        {
            _widget = widget;
            _lifeTime = lifeTime;
            AppViewModel.Popups.Open(
                PopupType.BluelightChestRewardPopup,
                    new BluelightChestRewardPopupContext.State { BlackMarketItemId = blackMarketItemId });
        }

        public static void TryClose()
        {
            AppViewModel.Popups.Close(PopupType.BluelightChestRewardPopup);
        }

        public void Start()
        {
            // With no anchor widget or no container there is nothing to place, so the prefab
            // layout stays as it is.
            if (_widget == null || Container == null)
            {
                return;
            }

            var worldPosition = Container.transform.position;

            // worldCorners 0 and 3 are the bottom-left and bottom-right corners, so their mean is
            // the widget's horizontal centre; for example, 100 and 300 give 200.
            var imagePosition = 
                (_widget.worldCorners[0].x + _widget.worldCorners[3].x) / 2; // x of center widget

            // Bottom edge minus a quarter of the widget's height; a widget spanning y 100 to 180
            // puts the container at 100 - 80/4 = 80.
            var yPosition = 
                _widget.worldCorners[0].y - (_widget.worldCorners[1].y - _widget.worldCorners[0].y) / 4;

            // The container keeps its own x and z; only its height follows the anchor.
            var containerPosition = new Vector3(worldPosition.x, yPosition, worldPosition.z);

            if (Arrow != null)
            {
                var arrowPosition = Arrow.transform.position;
                var arrowNewPosition = new Vector3(imagePosition, arrowPosition.y, arrowPosition.z);

                Arrow.transform.position = arrowNewPosition;
            }

            Container.transform.position = containerPosition;
        }

        public void Update()
        {
            // Once the lifetime reaches zero, OnClose is called on every following frame for as
            // long as this Update keeps running.
            _lifeTime -= Time.deltaTime;

            if (_lifeTime <= 0f)
            {
                Context.OnClose();
            }
        }
    }
}
