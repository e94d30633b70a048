namespace Assets.Model.Base.Gameplay.Quests

{
    /// <summary>
    /// Starts at 1; None, 0, names no discount.
    /// </summary>
    public enum StaticDiscountTypeId

    {

        None = 0,

        BlackMarket = 1,

        Resurrection,

        Boosters

    }

}
