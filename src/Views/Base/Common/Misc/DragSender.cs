/*
 * Passes drag deltas received by this object on to an assigned ArcDragCamera. Drags are ignored
 * when no camera is assigned.
 */
using JetBrains.Annotations;

using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    public class DragSender : MonoBehaviour
    {
        [UsedImplicitly]
        public ArcDragCamera ArcDragCamera;

        [UsedImplicitly]
        public void OnDrag(Vector2 delta)
        {
            if (!ArcDragCamera)
                return;

            ArcDragCamera.OnDrag(delta);
        }
    }
}
