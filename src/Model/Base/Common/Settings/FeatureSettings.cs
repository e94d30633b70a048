/*
 * Turns the sign-in result's parameter list into one read-only set of feature switches and values.
 * The constructor first passes the same dto to each nested settings class. It then derives most
 * flags from exact token membership, and a few flags are inverted so the feature is on unless a
 * disable token appears. Numeric and list values come from name:value entries found by substring
 * match and split on the colon, each with its own fallback.
 */
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Assets.Model.Base.Gameplay.Login;
    using UnityEngine;

    public class FeatureSettings
    {
	    /// <summary>
	    /// Semicolon-separated codes from the disabled_languages entry, or an empty array when that
	    /// entry is absent.
	    /// </summary>
	    public readonly string[] DisabledLanguages;
		
        /// <summary>
        /// Falls back to 1 when absent or unparsable.
        /// </summary>
        public readonly double UnitSpeedCoefficient;

        public readonly LocalStorageSettings LocalStorage;

        public readonly UnitSettings Unit;

        public readonly BlackMarketSettings BlackMarket;

        public readonly AllianceSettings Alliance;

        public readonly RateSettings Rate;

        public readonly ShopSettings Shop;

        public readonly SectorTeleportationSettings SectorTeleportation;

        public readonly InventorySettings Inventory;

        public readonly ShareSettings Share;

        public readonly TechnologySettings Technology;

        public readonly AggressivesPackSettings AggressivePacks;

        public readonly ProductsVisibleSettings ProductsVisible;

        public readonly MessagesSettings Messages;

        public readonly VideoSettings Video;

        public readonly bool DefenderLimitEnabled;
        
        public readonly bool ConsumptionBoostsEnabled;

        public readonly bool SkillsEnabled;

        public readonly bool VipEnabled;
        
        public readonly bool IsCheatGrabFixed;
        
        public readonly bool TowersEnabled;

        public readonly bool ViralityEnabled;
		
		public readonly bool StoryRaidsEnabled;
		
	    public readonly bool FilterTopAchievements;
        
        public readonly bool MovementBoostsEnabled;

        public readonly bool AllianceMissionEnabled;
        
        public readonly bool NotificationTrackingDisabled;
        
        public readonly bool SessionChestEnabled;
        
        public readonly bool LoyaltyProgramEnabled;
        
        public readonly bool GiftsLocalNotificationEnabled;
        
        public readonly bool ChatRoomsEnabled;
        
        public readonly bool AllianceChatModerationEnabled;
        
        public readonly bool IncognitoModeEnabled;
        
        public readonly bool AllowTroopsStarvation;

        /// <summary>
        /// Falls back to 5 when absent or unparsable.
        /// </summary>
        public readonly int GlobalEventsRangeLevel;

        public readonly bool ShowTournamentMaxMultiplier;
        
        public readonly bool HideAggressivePacks;
        
        public readonly bool CanUseKayako;

        public readonly bool SendTroopsAndGoToMap;
        
        public readonly bool InstantBuyingEnabled;

        public readonly bool InventoryChestsDisabled;

        public readonly bool ResetDailyEnabled;

        public readonly bool UnitAutoHideEnabled;

        public readonly bool NewResourceBoostsEnabled;

        public readonly bool CancelUnitEnabled;

        public readonly bool ViberLoginEnabled;
        
        public readonly bool IsGemSlotsFixEnabled;

        public readonly bool AdditionalRaidLocationsEnabled;

        public readonly bool DynamicResourcesMinesEnabled;

        public readonly bool GetUserGameDataEnabled;

        /// <summary>
        /// Null means not configured, including a malformed or unparsable entry.
        /// </summary>
        public readonly int? SendTroopsAndGoTomapLevelLimit;

        public readonly int? AutoPlayBattleReportLevel;
        
        public FeatureSettings(SignInResultDto dto)
        {
            // Every nested class and every check below reads dto.SignInParameters, so the list
            // must be non-null here.
            this.LocalStorage = new LocalStorageSettings(dto);
            this.BlackMarket = new BlackMarketSettings(dto);
            this.Rate = new RateSettings(dto);
            this.Alliance = new AllianceSettings(dto);
            this.Shop = new ShopSettings(dto);
            this.Inventory = new InventorySettings(dto);
            this.Technology = new TechnologySettings(dto);
            this.AggressivePacks = new AggressivesPackSettings(dto);
            this.Messages = new MessagesSettings(dto);
            this.Video = new VideoSettings(dto);

            this.Unit = UnitSettings.Create(dto);
            this.Share = ShareSettings.Create(dto);
            this.SectorTeleportation = SectorTeleportationSettings.Create(dto);
            this.ProductsVisible = ProductsVisibleSettings.Create(dto);

            // These helpers read only dto and no fields set above, so their order does not matter.
            this.DisabledLanguages = GetDisabledLanguages(dto);
            this.UnitSpeedCoefficient = GetUnitSpeedCoefficient(dto);
            this.GlobalEventsRangeLevel = GetGlobalEventsRangeLevel(dto);
            this.SendTroopsAndGoTomapLevelLimit = GetSendTroopsAndGoToMapLevelLimit(dto);
            this.AutoPlayBattleReportLevel = GetAutoPlayBattleReportLevel(dto);
            // List.Contains compares whole entries, so an entry carrying a value suffix such as
            // name:1 does not count as the bare flag.
            this.DefenderLimitEnabled = dto.SignInParameters.Contains("defender_limit_enabled");
            this.SkillsEnabled = dto.SignInParameters.Contains("skill_tree_enabled");
            this.ConsumptionBoostsEnabled = dto.SignInParameters.Contains("consumption_boosts_enabled");
            this.VipEnabled = dto.SignInParameters.Contains("vip");
            this.FilterTopAchievements = dto.SignInParameters.Contains("filter_top_acievements");
            this.IsCheatGrabFixed = dto.SignInParameters.Contains("cheatgrab_fixed");
            this.TowersEnabled = dto.SignInParameters.Contains("towers_enabled");
            this.ViralityEnabled = dto.SignInParameters.Contains("has_virality");
            this.StoryRaidsEnabled = dto.SignInParameters.Contains("story_raid_locations_enabled");
            this.MovementBoostsEnabled = dto.SignInParameters.Contains("movement_boosts_enabled");
            this.AllianceMissionEnabled = dto.SignInParameters.Contains("alliance_missions_enabled");
            this.NotificationTrackingDisabled = dto.SignInParameters.Contains("notification_tracking_disabled");
            this.SessionChestEnabled = dto.SignInParameters.Contains("session_chest_enabled");
            this.LoyaltyProgramEnabled = dto.SignInParameters.Contains("loyalty_program_enabled");
            this.GiftsLocalNotificationEnabled = dto.SignInParameters.Contains("gifts_local_notification_enabled");
            this.ChatRoomsEnabled = dto.SignInParameters.Contains("chat_rooms_enabled");
            this.AllianceChatModerationEnabled = dto.SignInParameters.Contains("alliance_chat_moderation_enabled");
            this.IncognitoModeEnabled = dto.SignInParameters.Contains("incognito_mode_enabled");
            this.AllowTroopsStarvation = dto.SignInParameters.Contains("allow_troops_starvation");
            this.ShowTournamentMaxMultiplier = dto.SignInParameters.Contains("show_tournament_max_multiplier");
            this.HideAggressivePacks = dto.SignInParameters.Contains("hide_aggressive_packs");
            // Inverted: Kayako is usable unless disable_kayako is present.
            this.CanUseKayako = !dto.SignInParameters.Contains("disable_kayako");
            // Exact match only, so an entry open_map_after_send_troops_level_limit:N does not set
            // this flag; that entry is read by GetSendTroopsAndGoToMapLevelLimit.
            this.SendTroopsAndGoToMap = dto.SignInParameters.Contains("open_map_after_send_troops");
            this.InstantBuyingEnabled = dto.SignInParameters.Contains("instant_buying_enabled");
            // Inverted: chests count as disabled unless inventory_chests_enabled is present.
            this.InventoryChestsDisabled = !dto.SignInParameters.Contains("inventory_chests_enabled");
			this.ResetDailyEnabled = dto.SignInParameters.Contains("reset_daily_enabled");
            this.UnitAutoHideEnabled = dto.SignInParameters.Contains("unit_autohide_enabled");
            this.CancelUnitEnabled = dto.SignInParameters.Contains("cancel_unit_enabled");
            this.NewResourceBoostsEnabled = dto.SignInParameters.Contains("new_resource_boosts_enabled");
            // Inverted: Viber login is on unless viber_login_disabled is present.
            this.ViberLoginEnabled = !dto.SignInParameters.Contains("viber_login_disabled");
            this.IsGemSlotsFixEnabled = dto.SignInParameters.Contains("gem_slots_fix_enabled");
            this.AdditionalRaidLocationsEnabled 
                = dto.SignInParameters.Contains("bmi_additional_raidLocation_enabled");
	        this.DynamicResourcesMinesEnabled = dto.SignInParameters.Contains("dynamic_mines");
			this.GetUserGameDataEnabled = dto.SignInParameters.Contains("get_user_game_data_enabled");
        }

        /// <summary>
        /// Expects the entry as name:codes, where the codes are split on ';'. For example
        /// "disabled_languages:de;fr" gives ["de", "fr"]. Only the text between the first and
        /// second colons is used.
        /// </summary>
        private string[] GetDisabledLanguages(SignInResultDto dto)
        {
	        // Substring match: the first entry containing the text anywhere is taken.
	        var language = dto.SignInParameters.Find(
		        p => p != null && p.Contains("disabled_languages"));
			if (language == null)
				return new string[0];
	        return language.Split(':')[1].Split(';');
        }

        /// <summary>
        /// Expects name:value, so "unit_speed_coefficient:1.5" returns 1.5; the first entry
        /// containing the name is used.
        /// </summary>
        public double GetUnitSpeedCoefficient(SignInResultDto dto)
        {
            const string startString = "unit_speed_coefficient";

            var speedLevelString = dto.SignInParameters.Find(p => p != null && p.Contains(startString));
            if (speedLevelString == null)
                return 1;

            var value = speedLevelString.Split(':')[1];

            var valueToDouble = 1.0;
            // Parsed with the invariant culture, so the device locale does not affect parsing.
            // Falls back to 1 on failure.
            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valueToDouble))
            {
                return valueToDouble; 
            }

            return 1;
        }

        /// <summary>
        /// For example "global_events_range_level:3" returns 3. The default 5 applies when the
        /// entry is missing or when the value does not parse with the current culture.
        /// </summary>
        public int GetGlobalEventsRangeLevel(SignInResultDto dto)
        {
	        const string startString = "global_events_range_level";
            var rangeLevelString = dto.SignInParameters.Find(p => p != null && p.Contains(startString));
            if (rangeLevelString == null)
                return 5;
			
            var value = rangeLevelString.Split(':')[1];
			
            // TryParse overwrites this starting value with 0 on failure, so the 5 below is what a
            // bad value actually returns.
            var valueToInt = 1;
            if (int.TryParse(value, out valueToInt))
            {
                return valueToInt; 
            }

            return 5;
        }

        /// <summary>
        /// Also tolerates a null or empty list and an entry without a colon, returning null in
        /// every such case instead of a default.
        /// </summary>
        public int? GetSendTroopsAndGoToMapLevelLimit(SignInResultDto dto)
        {
        	var signInParameters = dto.SignInParameters;
        	if (signInParameters == null || signInParameters.Count == 0)
			{
				return null;
			}
        	var limit = signInParameters.FirstOrDefault(
				p => p != null && p.Contains("open_map_after_send_troops_level_limit"));
        	if (limit == null)
			{
				return null;
			}
        	// "open_map_after_send_troops_level_limit:10" splits into two parts and returns 10.
        	var values = limit.Split(':');
			if (values.Length < 2)
			{
				return null;
			}
        	int result;
			if (!int.TryParse(values[1], out result))
			{
				return null;
			}
			return result;
        }
		
		/// <summary>
		/// Same steps as the level-limit reader: "autoplay_battle_report_level:7" returns 7, and
		/// anything missing or malformed returns null.
		/// </summary>
		public int? GetAutoPlayBattleReportLevel(SignInResultDto dto)
        {
        	var signInParameters = dto.SignInParameters;
        	if (signInParameters == null || signInParameters.Count == 0)
			{
				return null;
			}
			var limit = signInParameters.FirstOrDefault(p => p != null && p.Contains("autoplay_battle_report_level"));
        	if (limit == null)
			{
				return null;
			}
        	var values = limit.Split(':');
			if (values.Length < 2)
			{
				return null;
			}
        	int result;
			if (!int.TryParse(values[1], out result))
			{
				return null;
			}
			return result;
        }
    }
}
