/*
 * Init records the hex sizes, initializes the base renderer and caches one line quad per hex
 * direction from a template hex; it has to run before CalculateGeometry. CalculateGeometry reads a
 * width-by-height grid of ids stored column by column at x * height + y and appends shifted copies
 * of those quads to a Geometry, which Flush writes into the mesh. In OneLine mode only three
 * directions are tested, so each shared edge is emitted once, in white. Otherwise cells holding -1
 * are skipped and each edge takes the color of its cell's id.
 */
using System.Collections.Generic;
using UnityEngine;
using LinesRenderer = Assets.Views.Base.Controls.MainScene.Map.Towers.LinesRenderer;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
{
  /// <summary>
  /// Builds quad-line meshes along the edges between hex cells that hold different ids, on an
  /// offset grid where even rows are shifted right by half a hex, as in the hex map.
  /// </summary>
  public class BorderRender : LinesRenderer
  {
    /// <summary>
    /// Row and column steps to the six neighbours for even and odd rows; index i also picks the hex
    /// edge from corner i to corner i + 1.
    /// </summary>
    private static readonly int[] CheckXeven = new[] { 1, 0, -1, 0, 1, 1 };
    private static readonly int[] CheckYeven = new[] { 1, 1, 0, -1, -1, 0 };
    private static readonly int[] CheckXodd = new[] { 0, -1, -1, -1, 0, 1 };
    private static readonly int[] CheckYodd = new[] { 1, 1, 0, -1, -1, 0 };

    /// <summary>
    /// Corners are placed at this fraction of the template size, which leaves a gap between
    /// neighbouring hexes.
    /// </summary>
    public float SizeScale = 0.9f;

    public bool OneLine = true;

    private float _hexWidth;
    private float _hexHeight;
    private float _hexHalfWidth;

    public delegate Color IdToColorDelegate(long id);

    private IdToColorDelegate _idToColorFunc;

    /// <summary>
    /// Per direction, a segment from this hex's corner to a corner of the neighbour; it is used
    /// between same-id cells.
    /// </summary>
    private readonly Geometry[] _bordersUniting = new Geometry[6];
    private readonly Geometry[] _borders = new Geometry[6];

    private void CacheBordersLines(Hexagon template)
    {
      var corners = new Vector3[Hexagon.CornersAmount];
      for (int i = 0; i < Hexagon.CornersAmount; i++)
      {
        corners[i] = Hexagon.Corner(template.Center, template.Size*SizeScale, i);
      }

      var neighbourOffset = new Vector3();
      for (int i = 0; i < Hexagon.CornersAmount; i++)
      {
        int xMul = CheckXeven[i];
        int yMul = CheckYeven[i];
        // Example: i = 0 gives ((-2 % 6) + 6) % 6 = 4, and i = 2 gives 0.
        int cornerId = ((i - 2)%6 + 6)%6;
        // The neighbour's position relative to an even-row cell; the even-row table serves every
        // row because the geometric offset between neighbours does not depend on the row. For i =
        // 0 (steps 1, 1) it is half a hex width right and one hex height up.
        neighbourOffset.Set(xMul*_hexWidth + (yMul%2 != 0 ? 0 : _hexHalfWidth) - _hexHalfWidth, yMul*_hexHeight, 0);
        _bordersUniting[i] = CalculateLineGeometry(corners[i], corners[cornerId] + neighbourOffset);
        _borders[i] = CalculateLineGeometry(corners[i], corners[(i + 1)%6]);
      }
    }

    private Geometry CalculateLineGeometry(Vector3 from, Vector3 to)
    {
      var g = new Geometry();
      Vector3[] quad = MakeQuad(from, to, _halfSize);
      // pos
      g.Verts.AddRange(quad);
      // uv
      float u, v;

      Vector3 side0 = quad[0] - quad[1];
      // U and v are the quad's side lengths divided by _pixelMetrSize, so the texture coordinate
      // grows with line length; a side of 2 with a size of 0.5 gives u = 4.
      u = side0.magnitude/_pixelMetrSize.x;
      v = (quad[3] - quad[1]).magnitude/_pixelMetrSize.y;

      g.Uvs.Resize(4);
      g.Uvs.buffer[0].Set(u, 0);
      g.Uvs.buffer[1].Set(0, 0);
      g.Uvs.buffer[2].Set(u, v);
      g.Uvs.buffer[3].Set(0, v);

      return g;
    }

    private void AddBorderGeometry(Geometry geomToFill, Geometry border, Vector2 shift, Color color)
    {
      // The vertex count before appending is the base index for this quad's triangles.
      int offset = geomToFill.Verts.size;

      geomToFill.Verts.Resize(geomToFill.Verts.size + 4);
      geomToFill.Verts.buffer[offset + 0].Set(border.Verts.buffer[0].x + shift.x, border.Verts.buffer[0].y + shift.y, 0);
      geomToFill.Verts.buffer[offset + 1].Set(border.Verts.buffer[1].x + shift.x, border.Verts.buffer[1].y + shift.y, 0);
      geomToFill.Verts.buffer[offset + 2].Set(border.Verts.buffer[2].x + shift.x, border.Verts.buffer[2].y + shift.y, 0);
      geomToFill.Verts.buffer[offset + 3].Set(border.Verts.buffer[3].x + shift.x, border.Verts.buffer[3].y + shift.y, 0);

      geomToFill.Uvs.Resize(offset + 4);
      geomToFill.Uvs.buffer[offset + 0] = border.Uvs.buffer[0];
      geomToFill.Uvs.buffer[offset + 1] = border.Uvs.buffer[1];
      geomToFill.Uvs.buffer[offset + 2] = border.Uvs.buffer[2];
      geomToFill.Uvs.buffer[offset + 3] = border.Uvs.buffer[3];

      // Colors exist only in multi-id mode, which is why Flush checks the color count against the
      // vertex count.
      if (!OneLine)
      {
        geomToFill.Colors.Resize(offset + 4);
        geomToFill.Colors.buffer[offset + 0] = color;
        geomToFill.Colors.buffer[offset + 1] = color;
        geomToFill.Colors.buffer[offset + 2] = color;
        geomToFill.Colors.buffer[offset + 3] = color;
      }

      // triangles
      int tris = geomToFill.Indices.size;
      geomToFill.Indices.Resize(geomToFill.Indices.size + 6);
      // Two triangles per quad: (0, 1, 2) and (1, 3, 2).
      geomToFill.Indices.buffer[tris + 0] = offset + 0;
      geomToFill.Indices.buffer[tris + 1] = offset + 1;
      geomToFill.Indices.buffer[tris + 2] = offset + 2;
      geomToFill.Indices.buffer[tris + 3] = offset + 1;
      geomToFill.Indices.buffer[tris + 4] = offset + 3;
      geomToFill.Indices.buffer[tris + 5] = offset + 2;
    }

    public void Init(Hexagon template)
    {
      _hexWidth = template.Width;
      _hexHeight = template.Height;
      _hexHalfWidth = _hexWidth * 0.5f;
      base.Init();
      CacheBordersLines(template);
    }

    protected override void Awake()
    {
      // Intentionally empty: initialization happens in Init.
    }

    public void SetColorConvertFunc(IdToColorDelegate func)
    {
      _idToColorFunc = func;
    }

    private Color IdToColor(long id)
    {
      // Without a conversion delegate every border is white.
      return _idToColorFunc == null ? Color.white : _idToColorFunc(id);
    }

    public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
    {
      // A zero dimension returns before Clear, so geomToFill keeps its previous contents.
      if (width == 0 || height == 0) return;

      geomToFill.Clear();

      var worldPos = Vector2.zero;
      int[] xMuls = CheckXeven;
      int[] yMuls = CheckYeven;
      // Directions 0 to 2 are the two neighbours in the next row and the left neighbour, so each
      // edge is tested by only one of the two cells it separates.
      int mulCount = OneLine ? 3 : xMuls.Length;

      for (int x = 0; x < width; x++)
      {         
        for (int y = 0; y < height; y++)
        {
         
          // In OneLine mode cells holding -1 are still compared, so their edges with other ids are
          // drawn.
          if (!OneLine && data[x * height + y] == -1)
            continue;
          bool isEven = y%2 == 0;
          xMuls = isEven ? CheckXeven : CheckXodd;
          yMuls = isEven ? CheckYeven : CheckYodd;
          Color color = OneLine ? Color.white : IdToColor(data[x*height + y]);

          for (int i = 0; i < mulCount; i++)
          {
            int xMul = x + xMuls[i];
            int yMul = y + yMuls[i];

            // Out of field
            if (xMul >= width || xMul < 0 || yMul >= height || yMul < 0)
              continue;

            if (data[x*height + y] == data[xMul*height + yMul])
            {
              if (OneLine)
                continue;

              // try to unite hex borders
              int cornerId = ((i - 2)%6 + 6)%6;
              // to find refer hex corner id in XY dimension
              bool even = yMul%2 == 0;
              int[] chkX = even ? CheckXeven : CheckXodd;
              int[] chkY = even ? CheckYeven : CheckYodd;
              int xMulRef = xMul + chkX[cornerId];
              int yMulRef = yMul + chkY[cornerId];
              // if next hex not in field or next hex was same hex
              if(xMulRef < width && xMulRef >= 0 && yMulRef < height && yMulRef >= 0 && data[xMul*height + yMul] == data[xMulRef*height + yMulRef])
                continue;

              //Calculate start point.
              worldPos.Set(x*_hexWidth + (isEven ? _hexHalfWidth : 0), y*_hexHeight);

              AddBorderGeometry(geomToFill, _bordersUniting[i], worldPos, color);
            }
            else
            {
              //Calculate start point.
              worldPos.Set(x*_hexWidth + (isEven ? _hexHalfWidth : 0), y*_hexHeight);
             
              // Different ids draw this hex's own edge from corner i to corner i + 1.
              AddBorderGeometry(geomToFill, _borders[i], worldPos, color);
            }
          }
        }
      }
    }

    public void Flush(Geometry geometry)
    {
      _mesh.Clear();
      // Every list is trimmed to size by ToArray, and colors are assigned only when they match the
      // vertex count.
      _mesh.vertices = geometry.Verts.ToArray();
      _mesh.uv = geometry.Uvs.ToArray();
      if (geometry.Colors.size == geometry.Verts.size)
        _mesh.colors = geometry.Colors.ToArray();
      _mesh.triangles = geometry.Indices.ToArray();
      _mesh.RecalculateBounds();
      // Passing false keeps the mesh data readable on the CPU after upload.
      _mesh.UploadMeshData(false);
    }
  }
}
