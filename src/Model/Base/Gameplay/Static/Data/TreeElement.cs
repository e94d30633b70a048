using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    /// <summary>
    /// Element of a tree laid out at X,Y. It holds both an older and a newer Part flag set, and the
    /// echelon is optional.
    /// </summary>
    public class TreeElement
    {
        [JsonAttribute("i")] public int TypeId;
        [JsonAttribute("x")] public int X;
        [JsonAttribute("y")] public int Y;
        [JsonAttribute("e")] public PartOld OldElements;
        [JsonAttribute("n")] public Part Elements;
        [JsonAttribute("c")] public int? Echelon;
    }

    public static class PartUtils
    {
        /// <summary>
        /// Returns true only when every bit set in part is also set in elements; an empty part
        /// always gives true.
        /// </summary>
        public static bool IsExists(this Part elements, Part part)
        {
            return (elements & part) == part;
        }
    }
}
