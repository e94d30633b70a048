/*
 * Tournament complexity: None at 0 as the default, then Low to High as 1 to 3.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum TournamentComplexity

    {

        None = 0,

        Low = 1,

        Mid = 2,

        High = 3

}

}
