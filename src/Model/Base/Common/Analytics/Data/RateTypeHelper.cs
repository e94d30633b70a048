/*
 * Turns a RateType into the readable text used as the Google Analytics action for rate results.
 * Only the four listed values map; any other value throws.
 */
using System;

namespace Assets.Model.Base.Common.Analytics.Data
{
	public static class RateTypeHelper
	{
		private const string OkAfterGoodRate = "Player pressed OK and want to rate application on store";
		private const string NoAfterGoodRate = "Player pressed No and canceled store opening";
		private const string OkAfterBadRate = "Player pressed OK and want to leave feedback";
		private const string NoAfterBadRate = "Player pressed No and canceled feedback";

		public static string GetTypeName(RateType type) {
			switch (type)
			{
				case RateType.ExitAfterBadRate:
					return NoAfterBadRate;
				case RateType.ExitAfterGoodRate:
					return NoAfterGoodRate;
				case RateType.WentToStoreAfterGoodRate:
					return OkAfterGoodRate;
				case RateType.WentToSupportAfterBadRate:
					return OkAfterBadRate;
			}

			throw new Exception("Unknown rate type");
		}
	}
}
