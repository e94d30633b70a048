/*
 * Draws a grid of hexagons as one dynamic mesh, made of copies of a template hexagon, and colours
 * each cell through a colour function supplied by the caller. Awake creates the mesh and caches
 * the template's vertices, colours and indices. CalculateGeometry fills a Geometry owned by the
 * caller with every cell and records the grid size, and FlushGeometry then moves that geometry
 * into the mesh. Colour-only refreshes go through UpdateGeometryColors and FlushUpdatedColors.
 * These depend on the size recorded by the last CalculateGeometry, so that call must come first on
 * the same Geometry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    [RequireComponent(typeof (MeshFilter))]
    public class HexagonMap : MonoBehaviour
    {
        public Hexagon Template;
        public BorderRender BorderRender;

        private MeshFilter _meshFilter;
        private Mesh _mesh;

        private float _hexWidth;
        private float _hexHeight;

        /// <summary>
        /// Geometry of one template cell, cached once in Awake and copied into every cell with that
        /// cell's offset added.
        /// </summary>
        private readonly List<Vector3> _hexVerts = new List<Vector3>();
        private readonly List<Color> _hexCols = new List<Color>();
        private readonly List<int> _hexIndices = new List<int>();

        public delegate Color IdToColorDelegate(long id);

        /// <summary>
        /// Stays null until SetColorConvertFunc is called, and IdToColor then falls back to
        /// EmptyHexColor.
        /// </summary>
        private IdToColorDelegate _idToColorFunc;
        /// <summary>
        /// Fully transparent black, used for cells that have no colour function or no data.
        /// </summary>
        private static readonly Color EmptyHexColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Grid size from the last CalculateGeometry; UpdateGeometryColors loops over these values
        /// rather than over its own width and height arguments.
        /// </summary>
        private int _width, _height;

        private void Awake()
        {
            this._meshFilter = this.GetComponent<MeshFilter>();

            this._mesh = new Mesh();
            // Hints to Unity that this mesh is rewritten often.
            this._mesh.MarkDynamic();

            this._meshFilter.mesh = this._mesh;

            this.Template.FillGeometry(this._hexVerts, this._hexCols, this._hexIndices);

            this._hexWidth = this.Template.Width;
            this._hexHeight = this.Template.Height;

            // The border renderer is initialised with the same template, so both use the same cell
            // size.
            this.BorderRender.Init(this.Template);
        }

        public void SetColorConvertFunc(IdToColorDelegate func)
        {
            this._idToColorFunc = func;
        }

        private Color IdToColor(long id)
        {
            return this._idToColorFunc != null ? this._idToColorFunc(id) : EmptyHexColor;
        }

        /// <summary>
        /// Rewrites the colours in place over the grid laid out by the last CalculateGeometry, with
        /// data read column by column at i*height+j using the new height. For example, with a new
        /// width of 3 and height of 2, cell (2,1) reads data[5].
        /// </summary>
        public void UpdateGeometryColors(Geometry geomToFill, BetterList<long> data, int width, int height)
        {
            var hexColCnt = this._hexCols.Count;

            for (var i = 0; i < this._width; i++)
            {
                for (var j = 0; j < this._height; j++)
                {
                    // Start of this cell's colour block. With 6 colours per hex and _height 2,
                    // cell (1,0) starts at (1*2+0)*6 = 12.
                    var colIndex = (i*this._height + j)*hexColCnt;
                    // Cells outside the new width or height get the empty colour, so a smaller
                    // data set never reads past its own layout.
                    var col = i < width && j < height ? this.IdToColor(data[i*height + j]) : EmptyHexColor;
                    for (var k = 0; k < hexColCnt; ++k)
                    {
                        geomToFill.Colors.buffer[colIndex + k] = col;
                    }
                }
            }
        }

        public void FlushUpdatedColors(Geometry geometry)
        {
            this._mesh.colors = geometry.Colors.buffer;
            // Passing false keeps the mesh data readable in memory, so later colour-only updates
            // can rewrite it.
            this._mesh.UploadMeshData(false);
        }

        /// <summary>
        /// Rebuilds all geometry for a width-by-height grid; data must hold width*height ids,
        /// indexed i*height+j.
        /// </summary>
        public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
        {
            geomToFill.Clear();

            var indBase = 0;
            var point = Vector3.zero;

            // Each buffer is sized exactly for the grid: vertices and colours per cell times the
            // cell count, and indices likewise.
            var vertexCnt = width*height*this._hexVerts.Count;
            geomToFill.Verts.ResizeTrimmed(vertexCnt);
            geomToFill.Colors.ResizeTrimmed(vertexCnt);
            geomToFill.Indices.ResizeTrimmed(width*height*this._hexIndices.Count);
            var vertIndex = 0;
            var indIndex = 0;

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    // Cell (i,j) sits at x = i*hexWidth, shifted half a hex on even rows, and y =
                    // j*hexHeight, which staggers the rows. With width 2 and height 1.5: (0,0)
                    // maps to (1,0), (0,1) to (0,1.5) and (1,0) to (3,0).
                    point.Set(i * this._hexWidth + (j % 2 == 0 ? this._hexWidth * 0.5f : 0.0f),
                        j * this._hexHeight, 0.0f);
                    // Add verts
                    for (var v = 0; v < this._hexVerts.Count; v++)
                    {
                        var p = this._hexVerts[v];
                        geomToFill.Verts.buffer[vertIndex + v].Set(p.x + point.x, p.y + point.y, p.z + point.z);
                    }

                    // Add colors
                    var tcol = this.IdToColor(data[i*height + j]);
                    for (var c = 0; c < this._hexCols.Count; ++c)
                    {
                        geomToFill.Colors.buffer[vertIndex + c] = tcol;
                    }

                    for (var ind = 0; ind < this._hexIndices.Count; ind++)
                    {
                        var index = this._hexIndices[ind];
                        // indBase moves the template's indices into this cell's block of vertices.
                        // With a 7-vertex template, index 0 of the third cell becomes 14.
                        geomToFill.Indices.buffer[indIndex + ind] = index + indBase;
                    }

                    indBase += this._hexVerts.Count;
                    vertIndex += this._hexVerts.Count;
                    indIndex += this._hexIndices.Count;
                }
            }

            // Recorded so that UpdateGeometryColors can find each cell's colour block later.
            this._width = width;
            this._height = height;
        }

        public void FlushGeometry(Geometry geometry)
        {
            // Clearing first stops the old triangles from pointing past a new, shorter vertex
            // array while the arrays are being assigned.
            this._mesh.Clear();
            this._mesh.vertices = geometry.Verts.buffer;
            this._mesh.colors = geometry.Colors.buffer;
            this._mesh.triangles = geometry.Indices.ToArray();
            this._mesh.RecalculateBounds(); // this could be heavy! 
            this._mesh.UploadMeshData(false);
        }
    }
}
