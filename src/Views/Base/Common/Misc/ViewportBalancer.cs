using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	/// <summary>
	/// Splits the screen between two cameras side by side. Balance runs from -1 (all to Right)
	/// through 0 (half each) to 1 (all to Left).
	/// </summary>
	public class ViewportBalancer : MonoBehaviour
	{
		public Camera Left;
		public Camera Right;

		public float Balance
		{
			set
			{
				var split = Mathf.Clamp01((value + 1f) / 2f);

				if (Left != null) Left.rect = new Rect(0f, 0f, split, 1f);
				if (Right != null) Right.rect = new Rect(split, 0f, 1f - split, 1f);
			}
		}
	}
}
