/*
 * Rating tabs: Personal at 0 and Alliances at 1.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum RatingTabs

    {

        Personal = 0,

        Alliances

    }

}
