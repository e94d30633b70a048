/*
 * A mutable integer map coordinate with value equality, serialized under the keys x and y. It can
 * also be compared against MapPosStruct.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapPos
    {
        [JsonAttribute("x")]
        public int X;

        [JsonAttribute("y")]
        public int Y;

		public MapPos()
		{
			
		}

        public MapPos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact MapPos type, so a subclass instance never equals a MapPos.
            if (obj.GetType() != typeof (MapPos)) return false;
            return Equals((MapPos) obj);
        }

        public bool Equals(MapPos other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.X == X && other.Y == Y;
        }

		public bool Equals(MapPosStruct other)
		{
			return other.X == X && other.Y == Y;
		}

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes both axes so that swapped points differ: (1,2) hashes to 397^2 = 399 and
                // (2,1) to 794^1 = 795. The unchecked context lets a large X wrap instead of
                // throwing.
                return (X * 397) ^ Y;
            }
        }

        public override string ToString()
        {
            return String.Format("X: {0}, Y: {1}", X, Y);
        }

        public static bool operator ==(MapPos first, MapPosStruct second)
        {
            // A null MapPos never equals a struct, so null != struct yields true.
            return !ReferenceEquals(first, null) && first.Equals(second);
        }

        public static bool operator !=(MapPos first, MapPosStruct second)
        {
            return !(first == second);
        }
    }
}
