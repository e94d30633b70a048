using Assets.Model.Base.Gameplay.Raids.Data;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// Sprite of a raid location type: a destroyed site has the destroyed sprite, a story mission
    /// one of the two tower sprites, any other site the sprite of its type.
    /// </summary>
    public static class RaidLocationTypeIdExtension
    {
        public static int GetSpriteId(this RaidLocationTypeId typeId)
        {
            return (int) typeId;
        }

        public static string GetRaidLocationSpriteName(RaidLocationTypeId typeId, bool isDestroyed, bool isStoryMission, bool isAttacking)
        {
            return isDestroyed ? "raid_location_destroyed"
                : isStoryMission ? (isAttacking ? "Dark_tower" : "Light_tower")
                : "raid_location_" + typeId.GetSpriteId();
        }
    }
}
