/*
 * Reads unit, bunker, mine, gem and trading limits from the "us:" sign-in parameter as short-keyed
 * JSON. It also reads video playback flags from plain marker parameters. Create fills in
 * CancelationPeriod itself, since that field is left out of the JSON. A missing parameter gives
 * default settings, with every flag false and every limit zero. VideoSettings reads its three
 * values once in its constructor and never changes them after that.
 */
using System;
using Json;

namespace Assets.Model.Base.Common.Settings
{
	public class UnitSettings
	{
		[JsonAttribute("e")]
		public bool BunkerEnabled;
		[JsonAttribute("i")]
		public bool MinesEnabled;
		[JsonAttribute("b")]
		public bool BunkerLimitsRobbery;
		[JsonAttribute("d")]
		public bool DailyIncomingLimitEnabled;
		[JsonAttribute("m")]
		public long DailyIncomingMoneyLimit;
		[JsonAttribute("u")]
		public long DailyIncomingUraniumLimit;
		[JsonAttribute("t")]
		public long DailyIncomingTitaniteLimit;
		[JsonAttribute("p")]
		public int DailyIncomingDrawingsLimit;
		[JsonAttribute("a")]
		public int MaximumAttackConsumption;
		[JsonAttribute("g")]
		public int MaximumCooperativeAttackConsumption;
		[JsonAttribute("c")]
		public CooperativeAttack CooperativeAttack;
		[JsonAttribute("n")]
		public bool NoviceProtectionEnabled;
		[JsonAttribute("l")]
		public bool EnableLevelLimitationsForMines;
		/// <summary>
		/// Read straight from a JSON array. Its index meaning is not defined here.
		/// </summary>
		[JsonAttribute("w")]
		public long[] MaximumTowerLevelsAttackConsumption;
		[JsonAttribute("s")]
		public long MaximumMissileStrikeCapacity;
		[JsonAttribute("q")]
		public bool GemsEnabled;
		[JsonAttribute("f")]
		public int InitialGemCount;
		[JsonAttribute("os")]
		public int[] InitialGemSlots;
		[JsonAttribute("h")]
		public bool LowLevelGemsExtractEnabled;
		[JsonAttribute("lg")]
		public int LowGemsExtractLevel;
		[JsonAttribute("tc")]
		public bool TradingUnitCancellationEnabled;
		[JsonAttribute("zk")]
		public bool TradingCancelationForItemOnly;
		/// <summary>
		/// Skipped by the parser. Create sets it, so its value depends on which path built the
		/// object.
		/// </summary>
		[JsonSkip]
		public TimeSpan CancelationPeriod;
		
		public static UnitSettings Create(Gameplay.Login.SignInResultDto dto)
		{
			var unitSettingParameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("us:"));
			if (unitSettingParameter == null)
			{
				// On this path CancelationPeriod stays TimeSpan.Zero instead of the one minute set
				// below.
				return new UnitSettings();
			}

			// Only the first colon splits key from value, so colons inside the JSON stay in
			// settingsStr.
			var semicolonIndex = unitSettingParameter.IndexOf(':');
			string settingsStr = unitSettingParameter.Substring(semicolonIndex + 1);

			var settings = JsonMain.FromJsonStr<UnitSettings>(settingsStr, false);
			// Set after parsing, because JsonSkip keeps the parser from filling it.
			settings.CancelationPeriod = new TimeSpan(0, 0, 1, 0);

			return settings;
		}  
	}

	public class CooperativeAttack
	{
		[JsonAttribute("e")]
		public bool Enabled;
		[JsonAttribute("s")]
		public int MaximumSupportUsersNumber;
		[JsonAttribute("d")]
		public bool DisableSectorAttacks;
	}

	public class VideoSettings
	{
		public readonly bool CanPlayYoutubeVideo;
		public readonly bool UseServerToGetLink;
		public readonly string ServerUrlFormat;

		public VideoSettings(Gameplay.Login.SignInResultDto dto)
		{
			// Contains needs an exact match. A parameter that only starts with this text does not
			// count.
			CanPlayYoutubeVideo = !dto.SignInParameters.Contains("disable_youtube_plugin");
			UseServerToGetLink = dto.SignInParameters.Contains("youtube_server_get_link");
			// The prefix has no colon, so the value is whatever follows the first colon. If there
			// is no colon, ServerUrlFormat stays null.
			var youtubeServerUrl = dto.SignInParameters.Find(p => p != null && p.StartsWith("youtube_plugin_server_url"));
			if (youtubeServerUrl != null)
			{
				var colon = youtubeServerUrl.IndexOf(':');
				if (colon >= 0)
				{
					var url = youtubeServerUrl.Substring(colon + 1);
					ServerUrlFormat = url;
				}
			}
		}
	}
}
