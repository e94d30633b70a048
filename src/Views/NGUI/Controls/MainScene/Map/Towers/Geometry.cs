/*
 * Holds the vertex positions, UVs, colours and triangle indices of one mesh in growable lists, and
 * Clear empties all four so the same instance can be refilled.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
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
