/*
 * Names the two kinds of location: Mine and Tower.
 */
namespace Assets.Model.Base.Gameplay.Locations
{
    public enum LocationType
    {
        Mine,
        Tower
    }
}
