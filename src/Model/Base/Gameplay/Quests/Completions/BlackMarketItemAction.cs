/*
 * Black market item actions: Purchase 0 and Activation 1.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions

{
    public enum BlackMarketItemAction

    {

        Purchase,

        Activation

    }

}
