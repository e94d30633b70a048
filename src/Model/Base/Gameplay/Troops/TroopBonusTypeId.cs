namespace Assets.Model.Base.Gameplay.Troops
{
    /// <summary>
    /// Indexes of a troop type's defence values (BattleParameters.Defense) by the kind of attack
    /// defended against; the battle and black market screens read intelligence at 3 as well.
    /// </summary>
    public static class TroopBonusTypeId
    {
        public const int Intelligence = 3;
    }
}
