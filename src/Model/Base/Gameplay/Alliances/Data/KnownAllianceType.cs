/*
 * Known alliance relation kinds numbered 0 to 5, with None = 0 as the default.
 */
namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    public enum KnownAllianceType
    {
        None = 0,
        War = 1,
        Enemy = 2,
        Ally = 3,
        NonAggressionPact = 4,
        Challenge = 5
    }
}
