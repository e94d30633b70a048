/*
 * Has four skin statuses with implicit values 0 to 3 set by position, so reordering the members
 * renumbers them.
 */
namespace Assets.Model.Base.Gameplay.SectorScene
{
    public enum SectorSkinTypeStatuses
    {
        Normal,
        Invisible,
        ForceDisabled,
        New
    }
}
