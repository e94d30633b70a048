/*
 * Lays out the grid's children in rows of up to maxPerLine cells and places the block around the
 * grid's origin according to one of nine pivots. Reposition collects the children, sorting them by
 * name when sorting is on, and works out the row count and the last column index of a full row. It
 * then sets each child's local position from its column and row, moving it with a spring when
 * animating in play mode. Start runs the first layout without animation and then disables the
 * component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI {
  [AddComponentMenu ("Braredex/Interaction/Grid Pivot")]
  public class UIGridPivot : UIGrid {
    public enum PivotType {
      TopLeft, TopCenter, TopRight,
      MiddleLeft, MiddleCenter, MiddleRight,
      BottomLeft, BottomCenter, BottomRight
    };

    public PivotType Pivot;

    bool mStarted = false;

    /// <summary>
    /// Animation is turned off for the first layout, so children snap into place instead of
    /// springing from wherever they started.
    /// </summary>
    protected override void Start() {
      mStarted = true;

      var animate = animateSmoothly;
      animateSmoothly = false;

      Reposition();
      animateSmoothly = animate;
      enabled = false;
    }

    [ContextMenu ("Execute")]
    public override void Reposition() {
      // Before Start in play mode, only the request is recorded.
      if (Application.isPlaying && !mStarted) {
        mReposition = true;
        return;
      }
      mReposition = false;

      var t = transform;

      var cols = 0;
      var rows = 0;

      var list = new List<Transform>();
      for (var i = 0; i < t.childCount; i++) {
        var trans = t.GetChild(i);
        if (trans == null) continue;
        if (hideInactive && !NGUITools.GetActive(trans.gameObject)) continue;
        list.Add(trans);
      }

      if (sorting != Sorting.None) {
        list.Sort(SortByName);
      }

      var maxPerLine = this.maxPerLine;

      var childrenPerRow = list.Count - 1;
      if (maxPerLine > 0) {
        // With a limit, this becomes the last column index of a full row, maxPerLine minus 1, once
        // the children fill more than one row.
        childrenPerRow = list.Count <= maxPerLine ? list.Count - 1 : maxPerLine - 1;
      }

      int rowsCount = 1;
      if (maxPerLine > 0) {
        // With 7 children and maxPerLine 3, this gives 3 rows; with no limit everything sits in
        // one row.
        rowsCount = (int)Math.Ceiling(list.Count/((double)maxPerLine));
      }

      for (var i = 0; i < list.Count; ++i) {
        var trans = list[i];

        if (!NGUITools.GetActive(trans.gameObject) && hideInactive) {
          continue;
        }

        float depth = trans.localPosition.z;
        Vector3 pos = new Vector3(0f, 0f, depth);

        // Calculate oriantation
        switch (Pivot) {
          case PivotType.TopLeft:
          case PivotType.TopCenter:
          case PivotType.TopRight:
            pos.y = -cellHeight * rows;
            break;
          case PivotType.MiddleLeft:
          case PivotType.MiddleCenter:
          case PivotType.MiddleRight:
            // Middle centers the rows on the origin: with 3 rows, row 0 sits one cell up, row 1 at
            // 0 and row 2 one cell down. Bottom puts the last row at 0.
            pos.y = -cellHeight*(-rowsCount / 2f + rows + 0.5f);
            break;
          case PivotType.BottomLeft:
          case PivotType.BottomCenter:
          case PivotType.BottomRight:
            pos.y = -cellHeight * (rows + 1 - rowsCount);
            break;
        }

        switch (Pivot) {
          case PivotType.TopLeft:
          case PivotType.MiddleLeft:
          case PivotType.BottomLeft:
            pos.x = cellWidth * cols;
            break;
          case PivotType.TopCenter:
          case PivotType.MiddleCenter:
          case PivotType.BottomCenter:
            // With childrenPerRow 2, columns 0, 1 and 2 land at -1, 0 and +1 cells. A shorter last
            // row uses the same offsets, so it lines up with the columns above rather than being
            // centered on its own.
            pos.x = cellWidth*(-childrenPerRow/2f + cols);
            break;
          case PivotType.TopRight:
          case PivotType.MiddleRight:
          case PivotType.BottomRight:
            pos.x = cellWidth * (cols - childrenPerRow);
            break;
        }

        // Always update every element
        if (animateSmoothly && Application.isPlaying)
          SpringPosition.Begin(trans.gameObject, pos, 15f);
        else
          trans.localPosition = pos;

        // Advance the counter
        if (++cols >= maxPerLine && maxPerLine > 0) {
          // With maxPerLine at zero, the column count never wraps, so every child stays in row 0.
          cols = 0;
          rows++;
        }
      }

      UIScrollView scroll = NGUITools.FindInParents<UIScrollView>(gameObject);
      if (scroll != null) scroll.UpdateScrollbars(true);
    }
  }
}
