/*
 * Holds the vertex positions, UVs, colors and triangle indices for one mesh. Clear empties all
 * four lists so the same instance can be filled again.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class Geometry
	{
		public readonly BetterList<Vector3> Verts = new BetterList<Vector3>();
		public readonly BetterList<Vector2> Uvs = new BetterList<Vector2>();
		public readonly BetterList<Color> Colors = new BetterList<Color>();
		public readonly BetterList<int> Indices = new BetterList<int>();

		public void Clear()
		{
			Verts.Clear();
			Uvs.Clear();
			Colors.Clear();
			Indices.Clear();
		}
	}
}
