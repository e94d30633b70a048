/*
 * Value-type map cell built from two ints or from a MapPos, with coordinate equality, a matching
 * hash and component-wise arithmetic. == and != go through Equals, so two cells compare by
 * coordinates alone.
 */
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// Value twin of MapPos: a map cell.
    /// </summary>
    public struct MapPosStruct
    {
        public int X, Y;

        public MapPosStruct(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// A null position gives the origin.
        /// </summary>
        public MapPosStruct(MapPos pos)
        {
            // The cast to object turns this into a plain reference test, whatever == MapPos may
            // define.
            if ((object)pos == null)
            {
                X = 0;
                Y = 0;
            }
            else
            {
                X = pos.X;
                Y = pos.Y;
            }
        }

        public bool Equals(MapPosStruct other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is MapPosStruct && Equals((MapPosStruct)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes X and Y; unchecked lets the product wrap on overflow. E.g. (1, 2) gives
                // 397 ^ 2 = 399.
                return (X * 397) ^ Y;
            }
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static bool operator ==(MapPosStruct first, MapPosStruct second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(MapPosStruct first, MapPosStruct second)
        {
            return !first.Equals(second);
        }

        /// <summary>
        /// Component-wise: (1, 2) + (3, 4) is (4, 6).
        /// </summary>
        public static MapPosStruct operator +(MapPosStruct first, MapPosStruct second)
        {
            return new MapPosStruct(first.X + second.X, first.Y + second.Y);
        }

        public static MapPosStruct operator -(MapPosStruct first, MapPosStruct second)
        {
            return new MapPosStruct(first.X - second.X, first.Y - second.Y);
        }

        /// <summary>
        /// Integer division of each coordinate, truncated toward zero.
        /// </summary>
        public static MapPosStruct operator /(MapPosStruct pos, int divisor)
        {
            // E.g. (7, -7) / 2 gives (3, -3); a divisor of 0 throws DivideByZeroException.
            return new MapPosStruct(pos.X / divisor, pos.Y / divisor);
        }
    }
}
