/*
 * Fills the header shown for an alliance: name, short name, rating place, influence, territory,
 * achievement texts, flag, entry level and emblem. Values come from the given game data when it is
 * present and otherwise from the user's own alliance. A cached alliance note, when one exists,
 * overrides the emblem's logo and name. Some fields are set only for the user's own alliance or
 * only for a foreign one, so a reused header keeps earlier values in any field a call skips.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;

namespace Assets.ViewModel.Base.Forms.Alliances
{
    public class AllianceInfoHeaderContext : SimpleContext
    {
        public readonly StringProperty AllianceName = new StringProperty();
        public readonly StringProperty ShortName = new StringProperty();

        public readonly IntProperty RatingPlace = new IntProperty();
        public readonly StringProperty RatingBonusValue = new StringProperty();

        public readonly IntProperty RequiredLevel = new IntProperty();

        public readonly DoubleProperty Influence = new DoubleProperty();
        public readonly StringProperty Territory = new StringProperty();
        public readonly StringProperty PointsForTerritory = new StringProperty();

        public readonly StringProperty BonusForAchievementsText = new StringProperty();
        public readonly StringProperty InfluenceForAchievements = new StringProperty();

        public readonly IntProperty CountryFlag = new IntProperty();

        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly BoolProperty ShowAreaPower = new BoolProperty(); 

		public void Set(UserReadContext user, AllianceGameData gameData, string name, int ratingPlaceValue, double ratingValue, long allianceId)
        {
            // True only when the user is in an alliance and it is the alliance being shown.
            bool userAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;

            // ReSharper disable PossibleNullReferenceException
            double occupiedTerritory = gameData != null ? gameData.TowerData.OccupiedTeritoryPure : user.Alliance.Towers.OccupiedTeritoryPure;
            // Like occupiedTerritory, each value here reads from gameData when it is non-null and
            // otherwise from the user's own alliance.
            var achievements = gameData != null ? gameData.AchievementData.Achievements : user.Alliance.Achievement.Achievements;
            string logo = gameData != null ? gameData.AppearanceData.Logo : user.Alliance.Appearance.Logo;
            string shortName = gameData != null ? gameData.AppearanceData.ShortName : user.Alliance.Appearance.ShortName;
            var country = gameData != null ? gameData.MembershipData.Language : user.Alliance.Membership.Language;
			// The language value is passed to the flag as its integer.
			CountryFlag.Set((int)country);  
            // ReSharper restore PossibleNullReferenceException
            
            ShowAreaPower.Set(userAlliance);

            // The rating is rounded to a whole number, so 1534.6 shows as 1535.
            Influence.Set(Math.Round(ratingValue));

            // The territory text is empty when nothing is occupied, yet the points and bonus texts
            // below are still built from the same value, including zero.
            Territory.Set(occupiedTerritory > 0
                              ? AllianceInfoHelper.GetAllianceOccupiedTerritoryString(occupiedTerritory)
                              : string.Empty);

            PointsForTerritory.Set(AllianceInfoHelper.GetPointsForTerrytoryString(occupiedTerritory));
            BonusForAchievementsText.Set(AllianceInfoHelper.GetBonusForAchievementsString(occupiedTerritory, allianceId));
            InfluenceForAchievements.Set(AllianceInfoHelper.GetInfluenceForAchievementsString(achievements));

            // The entry level is shown only for another alliance with loaded data, and it is
            // raised to the static minimum. A required level of 3 with a minimum of 5 shows 5, and
            // a missing level also shows 5.
            if (!userAlliance && gameData != null)
            {
                int requiredLevelValue;
                if (gameData.MembershipData.RequiredMemberLevel != null)
                {
                    requiredLevelValue = gameData.MembershipData.RequiredMemberLevel.Value;
                    if (requiredLevelValue < StaticData.Current.AllianceData.MinimumMemberLevel)
                    {
                        requiredLevelValue = StaticData.Current.AllianceData.MinimumMemberLevel;
                    }
                }
                else
                {
                    requiredLevelValue = StaticData.Current.AllianceData.MinimumMemberLevel;
                }

                RequiredLevel.Set(requiredLevelValue);
            }

			var note = AppModel.AllianceNotes[allianceId];
            // A cached note replaces the logo from the data. Without a note, the emblem gets the
            // data logo and an empty short name.
            var emblemLoadColorCode = note == null ? logo : note.Logo;

            AllianceName.Set(name);
            ShortName.Set(shortName);
            // Adding 1 makes an incoming place of 0 show as place 1.
            RatingPlace.Set(ratingPlaceValue + 1);

            var emblemLoadShortName = note == null ? string.Empty : note.Name;
			EmblemContext.Set(emblemLoadColorCode, allianceId, emblemLoadShortName);
        }
    }
}
