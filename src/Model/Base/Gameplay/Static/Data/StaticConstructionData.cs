/*
 * Extra worker prices. The cap is the price count plus one, and n current workers make the next
 * one cost ExtraWorkerPrices[n-1]: with three prices the cap is 4, two workers pay the second
 * price, and four get null.
 */
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
	public class StaticConstructionData
	{
		[Json.Json("p")]
		public Resources[] ExtraWorkerPrices;

		public int GetWorkerMaxCount() {
			return ExtraWorkerPrices.Length + 1;
		}

		public Resources GetWorkerNextPrice(int currentWorkersCount) {
			return currentWorkersCount <= ExtraWorkerPrices.Length ? ExtraWorkerPrices[currentWorkersCount - 1] : null;
		}
	}
}
