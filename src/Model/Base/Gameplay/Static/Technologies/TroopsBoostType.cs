namespace Assets.Model.Base.Gameplay.Static.Technologies
{
	/// <summary>
	/// A troop type's time boost type (TroopsTypeInfo.TimeBoostType): a troops reward of a
	/// PremiumImpossible type is shown as a Boost25 troops boost, of a PremiumOnly type as a Boost50.
	/// </summary>
	public enum TroopsBoostType
	{
		PremiumImpossible,
		PremiumOnly
	}
}
