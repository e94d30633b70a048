using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	/// <summary>
	/// Gives its camera the set depth when it wakes.
	/// </summary>
	public class DepthSetter : MonoBehaviour
	{
		public Camera Camera;
		public float Depth;

		protected void Awake()
		{
			if (Camera != null)
				Camera.depth = Depth;
		}
	}
}
