/*
 * One requirement entry, made of a requirement kind, a type id, a level and a count, as held in
 * the saleable RequiredObjects arrays.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class RequiredObject {
        [JsonAttribute("r")]
        public RequiredType RequiredType;
        [JsonAttribute("t")]
        public int TypeId;
        [JsonAttribute("l")]
        public int Level;
        [JsonAttribute("c")]
        public int Count;
    }
}
