/*
 * Builds a mesh of border lines on a hex grid whose cells carry long ids, drawing a segment
 * wherever neighbouring cells hold different ids. Init(template) must run first: it sizes the grid
 * and caches one line quad per hex side. CalculateGeometry then copies shifted quads into a
 * Geometry, and Flush uploads that Geometry into the mesh. In OneLine mode all lines are white and
 * each shared side is drawn once. Otherwise, cells with id -1 are skipped, each cell draws its own
 * side of a border in its id's colour, and uniting segments are added across corners.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    public class BorderRender : LinesRenderer
    {
        public delegate Color IdToColorDelegate(long id);

        public float SizeScale = 0.9f;
        public bool OneLine = true;

        /// <summary>
        /// Neighbour offsets per direction, with one pair of tables for even y and one for odd y.
        /// In both, direction i and direction i + 3 point back at each other: from an even row,
        /// direction 0 goes to (x + 1, y + 1), and from that odd row, direction 3 at (-1, -1) comes
        /// back.
        /// </summary>
        private static readonly int[] CheckXeven = { +1, 0, -1, 0, +1, +1 };
        private static readonly int[] CheckYeven = { +1, +1, 0, -1, -1, 0 };
        private static readonly int[] CheckXodd = { 0, -1, -1, -1, 0, +1 };
        private static readonly int[] CheckYodd = { +1, +1, 0, -1, -1, 0 };

        private float _hexWidth;
        private float _hexHeight;
        private float _hexHalfWidth;

        private IdToColorDelegate _idToColorFunc;

        /// <summary>
        /// Per-direction quads in template space. _borders[i] joins corner i to corner i + 1, and
        /// _bordersUniting[i] joins corner i to a corner of the neighbouring hex in direction i.
        /// </summary>
        private readonly Geometry[] _bordersUniting = new Geometry[6];
        private readonly Geometry[] _borders = new Geometry[6];

        private void CacheBordersLines(Hexagon template)
        {
            // Corners are taken at Size * SizeScale, so with 0.9 each hex's border sits inside its
            // cell and the borders of two neighbouring cells stay apart.
            var hexCorners = new Vector3[Hexagon.CornersAmount];

            for (var neighb = 0; neighb < Hexagon.CornersAmount; neighb++)
            {
                hexCorners[neighb] = Hexagon.Corner(template.Center, template.Size * SizeScale, neighb);
            }

            var shift = new Vector3();

            for (var neighb = 0; neighb < 6; neighb++)
            {
                // shifts in field coords
                var x = CheckXeven[neighb];
                var y = CheckYeven[neighb];

                // C# % keeps the sign of the left operand, so 6 is added before the second %.
                // neighb 0 gives 4, 1 gives 5, and 2 gives 0.
                var neighbBack = ((neighb - 2) % 6 + 6) % 6;

                // For even y the half-width terms cancel. Direction 0 (x = 1, y = 1) gives
                // (hexHalfWidth, hexHeight), and direction 5 (x = 1, y = 0) gives (hexWidth, 0).
                shift.Set(x * _hexWidth + (y % 2 == 0 ? _hexHalfWidth : 0) - _hexHalfWidth, y * _hexHeight, 0);

                _bordersUniting[neighb] = CalculateLineGeometry(hexCorners[neighb], hexCorners[neighbBack] + shift);

                _borders[neighb] = CalculateLineGeometry(hexCorners[neighb], hexCorners[(neighb + 1) % 6]);
            }
        }

        private Geometry CalculateLineGeometry(Vector3 from, Vector3 to)
        {
            var geom = new Geometry();

            var quad = MakeQuad(from, to, _halfSize);

            geom.Verts.AddRange(quad);

            // u runs up to the distance between vertices 0 and 1 divided by _pixelMetrSize.x, and
            // v up to the distance between vertices 1 and 3 divided by _pixelMetrSize.y. Texture
            // coordinates therefore grow with the line's size instead of spanning 0 to 1.
            var sizeX = (quad[0] - quad[1]).magnitude / _pixelMetrSize.x;
            var sizeY = (quad[3] - quad[1]).magnitude / _pixelMetrSize.y;

            geom.Uvs.Resize(4);
            geom.Uvs.buffer[0].Set(sizeX, 0);
            geom.Uvs.buffer[1].Set(0, 0);
            geom.Uvs.buffer[2].Set(sizeX, sizeY);
            geom.Uvs.buffer[3].Set(0, sizeY);

            return geom;
        }

        private void AddBorderGeometry(Geometry geomToFill, Geometry border, Vector2 shift, Color color)
        {
            // Appends after the existing data, so vertex and index offsets start from the current
            // sizes and earlier borders are kept.
            var verticesCount = geomToFill.Verts.size;
            geomToFill.Verts.Resize(geomToFill.Verts.size + 4);
            geomToFill.Verts.buffer[verticesCount].Set(border.Verts.buffer[0].x + shift.x, border.Verts.buffer[0].y + shift.y, 0);
            geomToFill.Verts.buffer[verticesCount + 1].Set(border.Verts.buffer[1].x + shift.x, border.Verts.buffer[1].y + shift.y, 0);
            geomToFill.Verts.buffer[verticesCount + 2].Set(border.Verts.buffer[2].x + shift.x, border.Verts.buffer[2].y + shift.y, 0);
            geomToFill.Verts.buffer[verticesCount + 3].Set(border.Verts.buffer[3].x + shift.x, border.Verts.buffer[3].y + shift.y, 0);

            geomToFill.Uvs.Resize(verticesCount + 4);
            geomToFill.Uvs.buffer[verticesCount] = border.Uvs.buffer[0];
            geomToFill.Uvs.buffer[verticesCount + 1] = border.Uvs.buffer[1];
            geomToFill.Uvs.buffer[verticesCount + 2] = border.Uvs.buffer[2];
            geomToFill.Uvs.buffer[verticesCount + 3] = border.Uvs.buffer[3];

            // Colours are written only outside OneLine, so in OneLine mode Colors is not grown
            // with Verts and Flush leaves mesh colours unset.
            if (!OneLine)
            {
                geomToFill.Colors.Resize(verticesCount + 4);
                geomToFill.Colors.buffer[verticesCount] = color;
                geomToFill.Colors.buffer[verticesCount + 1] = color;
                geomToFill.Colors.buffer[verticesCount + 2] = color;
                geomToFill.Colors.buffer[verticesCount + 3] = color;
            }

            var indicesCount = geomToFill.Indices.size;
            geomToFill.Indices.Resize(geomToFill.Indices.size + 6);

            // Two triangles, (v0, v1, v2) and (v1, v3, v2), cover the quad.
            geomToFill.Indices.buffer[indicesCount] = verticesCount;
            geomToFill.Indices.buffer[indicesCount + 1] = verticesCount + 1;
            geomToFill.Indices.buffer[indicesCount + 2] = verticesCount + 2;
            geomToFill.Indices.buffer[indicesCount + 3] = verticesCount + 1;
            geomToFill.Indices.buffer[indicesCount + 4] = verticesCount + 3;
            geomToFill.Indices.buffer[indicesCount + 5] = verticesCount + 2;
        }

        public void Init(Hexagon template)
        {
            _hexWidth = template.Width;
            _hexHeight = template.Height;
            _hexHalfWidth = _hexWidth * 0.5f;

            Init();
            CacheBordersLines(template);
        }

        /// <summary>
        /// Overridden with an empty body so the base Awake does not run; setup happens in
        /// Init(template), which calls the base Init.
        /// </summary>
        protected override void Awake()
        {
            //do nothing
        }

        public void SetColorConvertFunc(IdToColorDelegate func)
        {
            _idToColorFunc = func;
        }

        private Color IdToColor(long id)
        {
            // Without a colour function, every border is white.
            return _idToColorFunc != null
                ? _idToColorFunc.Invoke(id)
                : Color.white;
        }

        /// <summary>
        /// data is read as data[x * height + y], so it must hold at least width * height ids, with
        /// all y values for one x stored together. When width or height is zero, the method returns
        /// before Clear and leaves geomToFill unchanged.
        /// </summary>
        public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
        {
            if (width == 0 || height == 0) return;

            geomToFill.Clear();

            var shift = Vector2.zero;

            var indexes = CheckXeven;
            var toCheck = CheckYeven;
            // OneLine checks only directions 0 to 2. Because i and i + 3 are opposite, each shared
            // side is then tested once, from one of its two cells.
            var limit = OneLine ? 3 : indexes.Length;

            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    // Id -1 marks a cell that draws nothing in coloured mode, although its
                    // neighbours still draw their side facing it.
                    if (!OneLine && data[x * height + y] == -1)
                    {
                        continue;
                    }

                    var isEvenColumn = y % 2 == 0;

                    indexes = isEvenColumn ? CheckXeven : CheckXodd;
                    toCheck = isEvenColumn ? CheckYeven : CheckYodd;

                    var hexColor = OneLine ? Color.white : IdToColor(data[x * height + y]);

                    for (var neighb = 0; neighb < limit; neighb++)
                    {
                        var checkX = x + indexes[neighb];
                        var checkY = y + toCheck[neighb];

                        if (checkX >= width || checkX < 0 || checkY >= height || checkY < 0)
                        {
                            continue;
                        }

                        // Equal ids mean no border on this side. In coloured mode, the cell one
                        // step from the neighbour in direction neighbBack is also tested, and a
                        // uniting segment is added only when that cell is outside the grid or
                        // holds a different id.
                        if (data[x * height + y] == data[checkX * height + checkY])
                        {
                            if (!OneLine)
                            {
                                var neighbBack = ((neighb - 2) % 6 + 6) % 6; // mod for negative number!
                                var currentIndexes = checkY % 2 == 0 ? CheckXeven : CheckXodd;
                                var currentToCheck = checkY % 2 == 0 ? CheckYeven : CheckYodd;

                                var backShiftedX = checkX + currentIndexes[neighbBack];
                                var backShiftedY = checkY + currentToCheck[neighbBack];

                                if (backShiftedX < width && backShiftedX >= 0 &&
                                    backShiftedY < height && backShiftedY >= 0 &&
                                    data[checkX * height + checkY] == data[backShiftedX * height + backShiftedY])
                                {
                                    // not need borders
                                }
                                else
                                {
                                    // check vertice uniting
                                    shift.Set(x * _hexWidth + (isEvenColumn ? _hexHalfWidth : 0), y * _hexHeight);
                                    AddBorderGeometry(geomToFill, _bordersUniting[neighb], shift, hexColor);
                                }
                            }
                        }
                        else
                        {
                            // Rows with even y are shifted right by half a hex. In coloured mode
                            // both cells of a differing pair reach this branch, and each draws its
                            // own copy of the side in its own colour.
                            shift.Set(x * _hexWidth + (isEvenColumn ? _hexHalfWidth : 0), y * _hexHeight);
                            AddBorderGeometry(geomToFill, _borders[neighb], shift, hexColor);
                        }
                    }
                }
            }
        }

        public void Flush(Geometry geometry)
        {
            _mesh.Clear();

            // Every list is trimmed to size by ToArray, and colours are assigned only when they match
            // the vertex count.
            _mesh.vertices = geometry.Verts.ToArray();
            _mesh.uv = geometry.Uvs.ToArray();
            if (geometry.Colors.size == geometry.Verts.size)
                _mesh.colors = geometry.Colors.ToArray();
            _mesh.triangles = geometry.Indices.ToArray();

            _mesh.RecalculateBounds();
            // Passing false keeps the mesh data readable from script after the upload.
            _mesh.UploadMeshData(false);
        }
    }
}
