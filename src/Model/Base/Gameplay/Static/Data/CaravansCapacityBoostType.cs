using System.Linq;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
	/// <summary>
	/// Caravan capacity boost from static data: its price, period and boost value.
	/// </summary>
	public class CaravansCapacityBoostType
	{
		[Json.Json("i")]
		public CaravansCapacityBoostTypeId TypeId;

		[Json.Json("r")]
		public Resources Price;

		[Json.Json("p")]
		public double Period;

		[Json.Json("b")]
		public int BoostValue;

		/// <summary>
		/// The boosts on sale with the smallest and with the biggest boost value.
		/// </summary>
		public static CaravansCapacityBoostType Small { get { return StaticData.Current.BlackMarketData.CaravansCapacityBoosts.OrderBy(b => b.BoostValue).First(); } }

		public static CaravansCapacityBoostType Big { get { return StaticData.Current.BlackMarketData.CaravansCapacityBoosts.OrderBy(b => b.BoostValue).Last(); } }
	}
}
