/*
 * Builds black-market options from the sign-in parameter list. A flag is set when its exact token
 * is in the list. Numeric options come from entries of the form name:value. GetValue finds the
 * first entry starting with the given prefix and takes the text after the first colon. ParseInt
 * and ParseDouble convert that text and give 0 when the entry is missing or does not parse.
 */
namespace Assets.Model.Base.Common.Settings
{
	using System;
	using System.Globalization;
	using Assets.Model.Base.Gameplay.Login;
	
	public class BlackMarketSettings
	{
		public readonly bool SellNearestNeededDrawings;
		public readonly bool SellBlackCrystals;
		public readonly bool MoveTroopsToSector;
		public readonly bool SaleableExperienceEnabled;
		public readonly double SaleableExperienceCrystalPrice;
		public readonly int SaleableExperienceMinPrice;
		public readonly int SaleableExperienceMaxLevel;
		public readonly int SaleableExperienceMaxCount;
		public readonly int UsedBlackMarketItemResetDailyLimit;
		public readonly bool EffectAttackPowerBonusEnabled;
		public readonly bool EffectDefensePowerBonusEnabled;
		
		public BlackMarketSettings(SignInResultDto dto)
		{
			this.SellBlackCrystals = dto.SignInParameters.Contains("skill_point_black_cristal_enabled");
			this.SellNearestNeededDrawings = dto.SignInParameters.Contains("sell_nearest_needed_drawings");
			this.MoveTroopsToSector = dto.SignInParameters.Contains("move_black_market_troops_to_sector");
			this.EffectAttackPowerBonusEnabled = dto.SignInParameters.Contains("bmi_effect_attack_power_bonus_enabled");
			this.EffectDefensePowerBonusEnabled = dto.SignInParameters.Contains("bmi_effect_defense_power_bonus_enabled");
			this.SaleableExperienceEnabled = dto.SignInParameters.Contains("saleable_experience_enabled");
			// The prefixes end with a colon, so only name:value entries match, never a bare flag
			// token with the same name.
			this.SaleableExperienceCrystalPrice = ParseDouble(dto, "saleable_experience_crystal_price:");
			this.SaleableExperienceMinPrice = ParseInt(dto, "saleable_experience_min_price:");
			this.SaleableExperienceMaxLevel = ParseInt(dto, "saleable_experience_max_level:");
			this.SaleableExperienceMaxCount = ParseInt(dto, "saleable_experience_max_count:");
			this.UsedBlackMarketItemResetDailyLimit = ParseInt(dto, "used_blackmarketitem_reset_daily_limit:");
		}
		
		private static int ParseInt(SignInResultDto dto, string name)
		{
			string value = GetValue(dto, name);
			if (value == null)
			{
				return 0;
			}
			int result;
			// TryParse uses the current culture and leaves result at 0 on failure, which is what
			// gets returned.
			int.TryParse(value, out result);
			return result;
		}
		
		private static double ParseDouble(SignInResultDto dto, string name)
		{
			string value = GetValue(dto, name);
			if (value == null)
			{
				return 0.0;
			}
			double result;
			// The invariant culture makes "2.5" parse the same on every device locale;
			// AllowThousands lets "1,000.5" parse as 1000.5.
			double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out result);
			return result;
		}
		
		private static string GetValue(SignInResultDto dto, string name)
		{
			// The first matching entry wins when several start with the prefix.
			string parameter = dto.SignInParameters.Find((string p) => p != null && p.StartsWith(name));
			if (parameter == null)
			{
				return null;
			}
			string[] parts = parameter.Split(new char[]
			{
				':'
			});
			if (parts.Length <= 1)
			{
				return null;
			}
			// Only the segment between the first and second colons is returned, so "name:1:2"
			// yields "1".
			return parts[1];
		}
	}
}
