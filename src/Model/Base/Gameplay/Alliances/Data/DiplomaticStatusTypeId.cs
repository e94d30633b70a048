/*
 * Diplomatic status ids between alliances, with None = 0 as the default, then Enemy and Ally.
 */
namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    public enum DiplomaticStatusTypeId
    {
        None = 0,
        Enemy = 1,
        Ally = 2,
    }
}
