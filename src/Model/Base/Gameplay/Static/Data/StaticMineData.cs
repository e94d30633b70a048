/*
 * Looks up a mine type by TypeId. First throws InvalidOperationException when no type matches.
 */
using Json;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticMineData
    {
        [JsonAttribute("t")] public MineType[] MineTypes;

        public MineType GetMineType(int typeId)
        {
            return MineTypes.First(m => m.TypeId == typeId);
        }
    }
}
