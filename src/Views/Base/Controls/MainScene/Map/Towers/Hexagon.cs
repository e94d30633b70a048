/*
 * Describes one hexagonal cell by its centre, a separate radius per axis, and a color. Corners sit
 * at 30° plus multiples of 60°, so corner 1 lies straight above the centre along y. FillGeometry
 * appends six corners, each with the cell color.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	[System.Serializable]
	public class Hexagon
	{
		public const int CornersAmount = 6;
		public Vector2 Center;
		public Vector2 Size;
		public Color Color;

		public float Width
		{
			get { return Mathf.Sqrt(3f) / 2f * (Size.x * 2f); }
		}

		public float Height
		{
			get { return Size.y * 2f * 0.75f; }
		}

		public void FillGeometry(List<Vector3> verts, List<Color> cols, List<int> indices)
		{
			for (var i = 0; i < CornersAmount; i++)
			{
				var vert = Corner(Center, Size, i);
				verts.Add(vert);
				if (i % 3 == 0)
				{
					indices.Add(i + 2);
					indices.Add(i + 1);
					indices.Add(i);
				}
				cols.Add(Color);
			}
			// Together with the two triangles from the loop, (2, 1, 0) and (5, 4, 3), these add
			// (0, 3, 2) and (3, 0, 5), giving four triangles that cover the hexagon.
			indices.Add(0);
			indices.Add(3);
			indices.Add(2);
			indices.Add(3);

			indices.Add(0);
			indices.Add(5);
		}

		public Vector2 Corner(int i)
		{
			return Corner(Center, Size, i % CornersAmount);
		}

		public static Vector2 Corner(Vector2 center, Vector2 size, int i)
		{
			var angleDeg = 60 * i + 30;
			var angleRad = Mathf.Deg2Rad*angleDeg;
			return new Vector2(center.x + size.x*Mathf.Cos(angleRad), center.y + size.y*Mathf.Sin(angleRad));
		}
	}
}
