/*
 * Passes received drag deltas to the assigned ArcDragCamera; does nothing when none is assigned.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
	public class AcrCameraDragSender : MonoBehaviour {

		public ArcDragCamera ArcDragCamera;

		public void OnDrag(Vector2 delta)
		{
			if (!ArcDragCamera)
				return;

			ArcDragCamera.OnDrag(delta);
		}
	}
}
