/*
 * Every DeltaSeconds, scans the ReadableChatMessage components under ItemsContainer and calls
 * InvokeCommand on each one whose position lies inside Frame's world rectangle. Update accumulates
 * frame time and Execute does the visibility test. Nothing runs until both Frame and
 * ItemsContainer are assigned.
 */
using Assets.Views.Base.Common.Bindings.Core;
using Assets.ViewModel.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public class ChatMessagesReader : MonoBehaviour
	{
        public UIWidget Frame;
        public GameObject ItemsContainer;

        private float _timeCounter;
        public float DeltaSeconds = 0.1f;

        protected void Update()
        {
            if (!Frame || !ItemsContainer)
                return;

            // Subtracting DeltaSeconds instead of zeroing keeps leftover time: with 0.1 and a 0.25
            // s frame the counter drops to 0.15, so the next Update fires again. A long frame
            // still fires Execute only once.
            _timeCounter += Time.deltaTime;

            if (_timeCounter >= DeltaSeconds)
            {
                _timeCounter -= DeltaSeconds;
                Execute();
            }
        }

        private void Execute()
        {
            var messages = ItemsContainer.GetComponentsInChildren<ReadableChatMessage>();
            foreach (var message in messages)
            {
                Vector3 msgPos = message.transform.position;

                Vector3[] frameConers = Frame.worldCorners;
                // Corners 0 and 2 are used as the lower-left and upper-right of the frame. Only
                // the message's pivot position is tested, with strict comparisons, so a message
                // exactly on an edge is not visible.
                bool isVisible = (msgPos.x > frameConers[0].x) && (msgPos.x < frameConers[2].x) && (msgPos.y > frameConers[0].y) && (msgPos.y < frameConers[2].y);

                if (isVisible)
                    message.InvokeCommand();
            }
        }
	}
}
