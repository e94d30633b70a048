/*
 * Bundle of resources, troops and skill points attached to a story step's attacking or defensive
 * location.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocationStoryBonus
    {
        [Json.Json("r")]
        public Resources Resources;
        [Json.Json("t")]
        public Troops.Troops Troops;
        [Json.Json("s")]
        public int SkillPoints;
    }
}
