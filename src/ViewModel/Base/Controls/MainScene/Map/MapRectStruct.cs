/*
 * Value-type rectangle of map cells, half open on the X2 and Y2 sides, with size, containment,
 * overlap, equality and hashing, plus conversion to the model's MapRect and widening by a margin.
 */
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// Value twin of MapRect: the cells from (X1, Y1) up to, not including, (X2, Y2).
    /// </summary>
    public struct MapRectStruct
    {
        public int X1, Y1, X2, Y2;

        /// <summary>
        /// Not clamped: X2 below X1 gives a negative width.
        /// </summary>
        public int Width
        {
            get { return X2 - X1; }
        }

        public int Height
        {
            get { return Y2 - Y1; }
        }

        /// <summary>
        /// Cell count, e.g. (0, 0) to (3, 2) gives 6.
        /// </summary>
        public int Square()
        {
            return Width * Height;
        }

        public bool Contains(MapPosStruct pos)
        {
            // X2 and Y2 are excluded: with X2 = 3, a cell at X 3 is outside.
            return pos.X >= X1 && pos.X < X2 && pos.Y >= Y1 && pos.Y < Y2;
        }

        public bool Contains(MapRectStruct rect)
        {
            // The inner rect may share edges with this one.
            return rect.X1 >= X1 && rect.X2 <= X2 && rect.Y1 >= Y1 && rect.Y2 <= Y2;
        }

        public bool Intersects(MapRectStruct rect)
        {
            // Strict tests, so two rects that only touch, where one's X2 equals the other's X1, do
            // not intersect.
            return rect.X1 < X2 && X1 < rect.X2 && rect.Y1 < Y2 && Y1 < rect.Y2;
        }

        public bool Equals(MapRectStruct other)
        {
            return X1 == other.X1 && Y1 == other.Y1 && X2 == other.X2 && Y2 == other.Y2;
        }

        public override bool Equals(object obj)
        {
            return obj is MapRectStruct && Equals((MapRectStruct)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = X1;
                // * binds tighter than ^, so each step is (hash * 397) ^ next field, wrapping on
                // overflow.
                hash = hash * 397 ^ Y1;
                hash = hash * 397 ^ X2;
                hash = hash * 397 ^ Y2;
                return hash;
            }
        }

        public MapRect ToMapRect()
        {
            return new MapRect { X1 = X1, Y1 = Y1, X2 = X2, Y2 = Y2 };
        }

        /// <summary>
        /// The rect widened by area cells on every side.
        /// </summary>
        public static MapRectStruct AddArea(MapRectStruct rect, int area)
        {
            // E.g. (2, 2)-(5, 5) with area 1 becomes (1, 1)-(6, 6); a negative area shrinks the
            // rect.
            return new MapRectStruct { X1 = rect.X1 - area, Y1 = rect.Y1 - area, X2 = rect.X2 + area, Y2 = rect.Y2 + area };
        }
    }
}
