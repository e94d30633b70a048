namespace Assets.Model.Base.Gameplay.Quests

{
    /// <summary>
    /// Starts at 1.
    /// </summary>
    public enum StaticDiscountTypeId

    {

        BlackMarket = 1,

        Resurrection,

        Boosters

    }

}
