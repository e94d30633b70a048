namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Index into a troop type's defence list (BattleParameters.Defense) for an area of use.
    /// Only the supply-recon area is read; its entry is the first one.
    /// </summary>
    public enum AreaType
    {
        ForSupplyRecon = 0
    }
}
