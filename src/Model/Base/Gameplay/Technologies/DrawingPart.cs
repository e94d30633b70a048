/*
 * Names one part of a drawing by drawing type id and part index.
 */
namespace Assets.Model.Base.Gameplay.Technologies
{
    using Json;

    public class DrawingPart
    {
        [JsonAttribute("t")]
        public int TypeId;

        [JsonAttribute("p")]
        public int Part;
    }
}
