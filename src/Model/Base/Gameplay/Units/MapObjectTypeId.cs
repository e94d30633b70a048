/*
 * Has two map object types: UserOrLocation is 0 and RaidLocation is 1.
 */
namespace Assets.Model.Base.Gameplay.Units
{
    public enum MapObjectTypeId
    {
        UserOrLocation = 0,
        RaidLocation = 1
    }
}
