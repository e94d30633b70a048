/*
 * Marks chat messages as read once their position lies inside Frame, checking ItemsContainer's
 * ReadableChatMessage children every DeltaSeconds.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class ChatMessagesReader : MonoBehaviour {
        public UIWidget Frame;
        public GameObject ItemsContainer;
        public float DeltaSeconds = 0.1f;

        private float _timeCounter;

        protected void Update () {
            if (!Frame || !ItemsContainer) {
                return;
            }
            _timeCounter += Time.deltaTime;
            if (_timeCounter >= DeltaSeconds) {
                // Subtracting keeps the leftover time. Example: with DeltaSeconds 0.1 and a 0.25 s
                // frame, 0.15 remains, so the next frame runs Execute again.
                _timeCounter -= DeltaSeconds;
                Execute();
            }
        }

        private void Execute () {
            var items = ItemsContainer.GetComponentsInChildren<ReadableChatMessage>();
            foreach (var item in items) {
                var pos = item.transform.position;
                var bounds = Frame.worldCorners;
                // The test is strict and uses the box spanned by corners 0 and 2, so an item
                // exactly on the frame edge is not marked.
                var inBounds = pos.x > bounds[0].x && pos.x < bounds[2].x && pos.y > bounds[0].y && pos.y < bounds[2].y;
                if (inBounds) {
                    item.MarkAsRead();
                }
            }
        } 
    }
}
