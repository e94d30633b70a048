namespace Assets.Model.Base.Gameplay.Inventory.Data
{
    /// <summary>
    /// How a power's value counts: PercentBonus adds its value in percent.
    /// </summary>
    public enum PowerType
    {
        PercentBonus = 0
    }
}
