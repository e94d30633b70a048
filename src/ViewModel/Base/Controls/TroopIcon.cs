namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// A troop icon by the troops group it stands for, in the order the groups open to mutation
    /// (tower levels 2 to 5).
    /// </summary>
    public enum TroopIcon
    {
        Catapult = 0,
        MagicCatapult = 4,
        Troll = 2,
        Ghost = 6
    }
}
