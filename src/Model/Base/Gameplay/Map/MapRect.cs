/*
 * A serializable map rectangle given by the corners X1/Y1 and X2/Y2. MapManager treats these as
 * inclusive bounds.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapRect
    {
        [JsonAttribute("x")]
        public int X1;

        [JsonAttribute("y")]
        public int Y1;

        [JsonAttribute("v")]
        public int X2;

        [JsonAttribute("u")]
        public int Y2;

		public override bool Equals(object obj)
		{
            // Equal only when the runtime type is the same and all four coordinates match.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
			}
            
            var rect = (MapRect)obj;

            return rect.X1 == X1
                && rect.X2 == X2
                && rect.Y1 == Y1
                && rect.Y2 == Y2;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public void CopyFrom(MapRect other)
		{
			// Copies the coordinates in place; other must not be null.
			X1 = other.X1;
			X2 = other.X2;
			Y1 = other.Y1;
			Y2 = other.Y2;
		}

		public override string ToString()
		{
			return string.Format("[{{X1: {0}, Y1: {1}}}, {{X2: {2}, Y2: {3}}}]", X1, Y1, X2, Y2);
		}
    }
}
