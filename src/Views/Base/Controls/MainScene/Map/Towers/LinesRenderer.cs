/*
 * Builds one dynamic mesh of flat, textured and coloured quads, one quad for each segment of every
 * polyline passed to AddLine. Init, called from Awake, creates the mesh and works out the
 * texture's size in world units and the half line width. AddLine adds vertices, UVs, colours and
 * indices to the shared lists, and Flush copies those lists into the mesh. Clear empties only the
 * lists, while ClearAll also empties the mesh. Subclasses can reuse the protected lists, MakeQuad
 * and the quad overload of AddLine.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    [RequireComponent(typeof(MeshFilter))]
    public class LinesRenderer : MonoBehaviour
    {
        private MeshFilter _meshFilter;
        protected Mesh _mesh;
        private MeshRenderer _meshRender;
        /// <summary>
        /// Texture size in world units: pixels divided by PixelPerMetr. For example, a 256x64
        /// texture at 32 pixels per metre gives 8x2. UVs are divided by it, so the texture repeats
        /// every 8 by 2 units.
        /// </summary>
        protected Vector2 _pixelMetrSize;
        /// <summary>
        /// Distance each edge of a quad sits from the centre line.
        /// </summary>
        protected float _halfSize;
        /// <summary>
        /// _normal and _side are scratch vectors reused by MakeQuad, so no new vectors are created
        /// per segment.
        /// </summary>
        private Vector3 _normal;
        private Vector3 _side;

        /// <summary>
        /// Read only in Init, so changing PixelPerMetr or LineWidth after Awake has no effect.
        /// </summary>
        public float PixelPerMetr = 1;
        public float LineWidth = 1;

        private List<BetterList<Vector3>> _linesList =
            new List<BetterList<Vector3>>();

        protected readonly BetterList<Vector3> _verts = new BetterList<Vector3>();
        protected readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
        protected readonly BetterList<Color> _cols = new BetterList<Color>();
        protected readonly BetterList<int> _indices = new BetterList<int>();
        /// <summary>
        /// Shared buffer returned by MakeQuad and overwritten on every call, so its contents must
        /// be used before MakeQuad is called again.
        /// </summary>
        private readonly Vector3[] _quad = new Vector3[4];

        protected virtual void Awake()
        {
            this.Init();
        }

        protected void Init()
        {
            this._meshFilter = this.GetComponent<MeshFilter>();
            this._meshRender = this.GetComponent<MeshRenderer>();

            this._mesh = new Mesh();
            this._mesh.MarkDynamic();

            this._meshFilter.mesh = this._mesh;


            // If the material has no texture, the size is one unit, so UVs equal lengths in world
            // units.
            if (this._meshRender.material.mainTexture)
            {
                this._pixelMetrSize = new Vector2(this._meshRender.material.mainTexture.width/this.PixelPerMetr,
                    this._meshRender.material.mainTexture.height/this.PixelPerMetr);
            }
            else
            {
                this._pixelMetrSize = Vector2.one;
            }

            this._halfSize = this.LineWidth*0.5f;
        }

        /// <summary>
        /// Empties the accumulated data; the mesh keeps its old contents until the next Flush or
        /// ClearAll.
        /// </summary>
        public void Clear()
        {
            this._linesList.Clear();

            this._verts.Clear();
            this._uvs.Clear();
            this._cols.Clear();
            this._indices.Clear();
        }

        public void ClearAll()
        {
            this._mesh.Clear();
            this.Clear();
        }

        /// <summary>
        /// Each pair of neighbouring points becomes its own quad with 4 vertices, 4 colours and 6
        /// indices, so n points give n-1 quads and fewer than two points add nothing. The quads are
        /// not joined at the corners.
        /// </summary>
        public void AddLine(BetterList<Vector3> linePoints, Color color)
        {
            // Reserving up front lets the lists grow once per line rather than once per segment.
            this._verts.Reserve(this._verts.size + (linePoints.size - 1)*4);
            this._uvs.Reserve(this._verts.size + (linePoints.size - 1)*4);
            this._cols.Reserve(this._verts.size + (linePoints.size - 1)*4);
            this._indices.Reserve(this._verts.size + (linePoints.size - 1)*6);

            for (var i = 0; i < linePoints.size - 1; i++)
            {
                this.AddLine(this.MakeQuad(linePoints.buffer[i], linePoints.buffer[i + 1], this._halfSize));
                // Four copies of the colour match the four vertices just added by the quad
                // overload.
                for (var j = 0; j < 4; j++)
                {
                    this._cols.Add(color);
                }
            }
        }

        public virtual void Flush()
        {
            // Vertices, UVs, colours and triangles are copied out with ToArray, so the lists can
            // keep growing after this.
            this._mesh.Clear();
            this._mesh.vertices = this._verts.ToArray();
            this._mesh.uv = this._uvs.ToArray();
            this._mesh.colors = this._cols.ToArray();
            this._mesh.triangles = this._indices.ToArray();
            this._mesh.RecalculateBounds(); // this could be heavy! 
        }

        /// <summary>
        /// Cross product written into a ref argument, so no new Vector3 is returned.
        /// </summary>
        private static void CrossFast(Vector3 lhs, Vector3 rhs, ref Vector3 result)
        {
            result.Set(lhs.y*rhs.z - lhs.z*rhs.y,
                lhs.z*rhs.x - lhs.x*rhs.z,
                lhs.x*rhs.y - lhs.y*rhs.x);
        }

        private static void NormalizeFast(ref Vector3 result)
        {
            var mag = result.magnitude;
            // A vector of near-zero length becomes zero rather than being divided by a tiny
            // magnitude.
            if (mag > Vector3.kEpsilon)
            {
                result.Set(result.x/mag,
                    result.y/mag,
                    result.z/mag);
            }
            else
            {
                result.Set(0.0f, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// The side direction is (s×e)×(e−s), normalised, which is perpendicular to the segment.
        /// For example, s=(0,0,1) and e=(1,0,1) give s×e=(0,1,0) and side (0,0,-1). If s and e lie
        /// on one line through the origin, the side is zero and the quad has no width. Corners 0
        /// and 1 are at the start, 2 and 3 at the end.
        /// </summary>
        protected Vector3[] MakeQuad(Vector3 s, Vector3 e, float w)
        {
            CrossFast(s, e, ref this._normal);
            CrossFast(this._normal, e - s, ref this._side);
            NormalizeFast(ref this._side);

            var negW = this._side*-w;
            var posW = this._side*w;

            this._quad[0].Set(s.x + posW.x, s.y + posW.y, s.z + posW.z);
            this._quad[1].Set(s.x + negW.x, s.y + negW.y, s.z + negW.z);
            this._quad[2].Set(e.x + posW.x, e.y + posW.y, e.z + posW.z);
            this._quad[3].Set(e.x + negW.x, e.y + negW.y, e.z + negW.z);
            return this._quad;
        }

        protected void AddLine(Vector3[] quad)
        {
            var vertBase = this._verts.size;
            this._verts.AddRange(quad);

            // u spans the quad's width and v its length, each measured in texture repeats. For
            // example, a segment 4 long and 1 wide with a size of (8,2) gives u=0.125 and v=2.
            var uvRightX = (quad[0] - quad[1]).magnitude/this._pixelMetrSize.x;
            var uvTopY = (quad[3] - quad[1]).magnitude/this._pixelMetrSize.y;

            // This may allocate!  hrm...
            this._uvs.Resize(vertBase + 4);
            this._uvs.buffer[vertBase + 0].Set(uvRightX, 0);
            this._uvs.buffer[vertBase + 1].Set(0, 0);
            this._uvs.buffer[vertBase + 2].Set(uvRightX, uvTopY);
            this._uvs.buffer[vertBase + 3].Set(0, uvTopY);

            var indexBase = this._indices.size;
            this._indices.Resize(this._indices.size + 6);
            // Two triangles, (0,1,2) and (1,3,2), cover the quad.
            this._indices.buffer[indexBase] = vertBase;
            this._indices.buffer[indexBase + 1] = vertBase + 1;
            this._indices.buffer[indexBase + 2] = vertBase + 2;
            this._indices.buffer[indexBase + 3] = vertBase + 1;
            this._indices.buffer[indexBase + 4] = vertBase + 3;
            this._indices.buffer[indexBase + 5] = vertBase + 2;
        }
    }
}
