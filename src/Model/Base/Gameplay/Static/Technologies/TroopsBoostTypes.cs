namespace Assets.Model.Base.Gameplay.Static.Technologies
{
	/// <summary>
	/// The troops boosts as fractions: Boost25 is 25%, Boost50 is 50%.
	/// </summary>
	public static class TroopsBoostTypes
	{
		public const double Boost25 = 0.25;
		public const double Boost50 = 0.5;
	}
}
