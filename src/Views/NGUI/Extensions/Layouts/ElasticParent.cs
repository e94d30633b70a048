/*
 * Resizes its own widget to fit the bounding box of its visible children plus Offsets, along the
 * axes chosen by ElasticWay. Children are not moved.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
	public class ElasticParent : BaseLayout
	{
		public enum Way
		{
			Vertical,
			Horizontal,
			Both
		}

		[ObservableProperty(EditedCallbackName = "Execute")]
		public Vector2 Offsets;

		[ObservableProperty(EditedCallbackName = "Execute")]
		public Way ElasticWay = Way.Both;

		private readonly Vector3[] _corners = new Vector3[2];

		protected override void RepositionChildren()
		{
			bool firstMatch = true;

			foreach (var child in GetChildren())
			{
				// Corner 0 is bottom-left and corner 2 is top-right. Adding the child's local
				// position puts them in this object's space.
				var childCoords = child.localCorners;
				var childPos = child.cachedTransform.localPosition;

				if (firstMatch)
				{
					_corners[0] = childCoords[0] + childPos;
					_corners[1] = childCoords[2] + childPos;
					firstMatch = false;
				}
				else
				{
					var c0 = childCoords[0] + childPos;
					var c1 = childCoords[2] + childPos;

					_corners[0].x = Mathf.Min(c0.x, _corners[0].x);
					_corners[0].y = Mathf.Min(c0.y, _corners[0].y);

					_corners[1].x = Mathf.Max(c1.x, _corners[1].x);
					_corners[1].y = Mathf.Max(c1.y, _corners[1].y);
				}
			}

			// With no visible children, the size is left unchanged and OnRepostion is not raised.
			if (firstMatch)
			{
				return;
			}

			// For example, children spanning x from -50 to 150 with Offsets.x of 20 give a width
			// of 220. An axis not selected keeps its current size.
			var delta = _corners[1] - _corners[0];

			int width = LayoutWidget.width;
			int height = LayoutWidget.height;
			if (ElasticWay == Way.Horizontal || ElasticWay == Way.Both)
				width = Mathf.FloorToInt(delta.x + Offsets.x);

			if (ElasticWay == Way.Vertical || ElasticWay == Way.Both)
				height = Mathf.FloorToInt(delta.y + Offsets.y);

			LayoutWidget.SetDimensions(width, height);

			CallOnRepostion();
		}
	}
}
