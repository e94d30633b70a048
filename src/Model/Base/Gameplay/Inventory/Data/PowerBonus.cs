namespace Assets.Model.Base.Gameplay.Inventory.Data
{ 
	/// <summary>
	/// Pair of attack and defense bonus values.
	/// </summary>
	public class PowerBonus
	{
		public double DefenseBonus { get; set; }
		public double AttackBonus { get; set; }
		/// <summary>
		/// The value of one power's bonus, and how it counts.
		/// </summary>
		public double Value { get; set; }
		public PowerType Type { get; set; }
	}
}
