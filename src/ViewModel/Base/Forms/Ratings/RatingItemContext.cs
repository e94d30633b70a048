/*
 * Holds the display state for one row of a player or alliance rating list, extending the alliance
 * list item with a user note, points text, place and award data. Each Set overload fills one kind
 * of row: player or alliance with a bonus, alliance with quest rewards, player with a mission
 * prize list, or player with quest rewards. AwardState is a bit mask of ShowFlags. The overloads
 * that assign Bonus replace the whole mask, and SetPlaceMode, SetPrize and SetQuestBonuses then
 * add or clear single bits, so they have to run after that assignment.
 */
using System;
using Assets.Model.Base;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.LoyalityProgram;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class RatingItemContext : AllianceListItemContext
    {
        const int MaxGlboalRatingPlace = 10000;
        /// <summary>
        /// In a user rating, places above this are shown as 999+.
        /// </summary>
        const int MaxOwnRatingPlace = 999;
        /// <summary>
        /// Black-market item ids 405 to 411 inclusive count as gem chests; GemChestIndex is the id
        /// minus 405, so 407 gives index 2.
        /// </summary>
        const int FirstGemChestItemId = 405;
        const int LastGemChestItemId = 411;

        public readonly UserNoteContext UserNote = new UserNoteContext();

        public readonly StringProperty
            RatingName = new StringProperty(),
            Points = new StringProperty(),
            Bonus = new StringProperty(),
            GoldMoneyValue = new StringProperty(),
            SkillPointsValue = new StringProperty(),
            GemChestCount = new StringProperty(),
            PlaceNumber = new StringProperty();

        public readonly IntProperty
            GemChestIndex = new IntProperty(),
            IconIndex = new IntProperty(),
            PlaceIndex = new IntProperty(),
            AwardState = new IntProperty();

        public readonly Collection<TrophyItemRegularContext> GlobalMissionRatingRewardsList = new Collection<TrophyItemRegularContext>();

        public enum RatingIcon { Attack, Defense, Robber, Raid }
        /// <summary>
        /// Bits combined into AwardState, so a row can show a cup and several rewards at once.
        /// </summary>
        [Flags]
        public enum ShowFlags
        {
            None        = 0,
            Cup         = 1 << 0,
            Bonus       = 1 << 1,
            GoldMoney   = 1 << 2,
            GemChest    = 1 << 3,
            SkillPoints = 1 << 4
        }


        public RatingItemContext()
        {
        }

        public void Set(string ratingName)
        {
            RatingName.Set(ratingName);
        }

        /// <summary>
        /// isPlayer picks the row kind: a player row gets only a user note, while an alliance row
        /// gets its id, note and emblem. An alliance row whose note is missing from
        /// AppModel.AllianceNotes returns early, with no points, bonus or place set.
        /// </summary>
        public void Set(UserReadContext user, RatingItem item, int place, bool isPlayer, long? territory)
        {
            if (isPlayer)
            {
                UserNote.Set(item.EntityId);
            }
            else
            {
                AllianceId = item.EntityId;
                AllianceNote.Set(user, AllianceId, false);

                AllianceNote allianceNote = AppModel.AllianceNotes[AllianceId];
                
                if (allianceNote == null)
                    return;

                EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, allianceNote.Name);
            }

            SetCorrectPointsValue(territory == null ? (double?)null : territory.Value, item.Points, isPlayer);
            Bonus.Set(Math.Round((double)item.Points));
            // Replaces any earlier flags with Bonus alone, and SetPlaceMode then ORs in Cup; for
            // example, place 2 gives 2 | 1 = 3 with PlaceIndex 1.
            AwardState.Set((int)ShowFlags.Bonus);
            SetPlaceMode(place, false);
        }

        /// <summary>
        /// Does nothing if the item or the note is null. Points are formatted as for a player, not
        /// as territory.
        /// </summary>
        public void Set(UserReadContext user, RatingItem item, AllianceNote allianceNote, int place, long? territory, 
    QuestBonuses questBonuses)
        {
            if (item == null || allianceNote == null)
                return;

            AllianceId = item.EntityId;
            AllianceNote.Set(user, allianceNote, false);
            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, allianceNote.Name);

            SetCorrectPointsValue(territory == null ? (double?)null : territory.Value, item.Points, true);
            Bonus.Set(Localizer.Instance.Localize("controls-allianceInfoControl-influenceText") + " " + Math.Round((double)item.Points));
            AwardState.Set((int) ShowFlags.Bonus);
            SetPlaceMode(place, false);
            // Quest reward bits are added after the Bonus assignment, so they are kept.
            SetQuestBonuses(questBonuses);
        }

        public void Set(
            UserReadContext user, 
            RatingItem item, 
            int place, 
            RatingType raidType)
        {

            UserNote.Set(item.EntityId);
            // The prize table is indexed from 0, so place 1 reads entry 0; when there is no prize,
            // the reward list is set from null.
            UserPrize prize = AppModel.Ratings.GetPrize(raidType, place - 1);

            GlobalMissionRatingRewardsList.Set(user,
                prize != null
                    ? TrophiesHelper.GetTrophyItemContexts(user, prize)
                    : null
                );

            SetCorrectPointsValue(null, item.Points, true);
            SetPlaceMode(place, false);
        }

        public void Set(
            UserReadContext user, 
            RatingItem item, 
            int place, 
            QuestBonuses questBonuses)
        {

            UserNote.Set(item.EntityId);

            SetQuestBonuses(questBonuses);

            SetCorrectPointsValue(null, item.Points, true);
            SetPlaceMode(place, false);
        }

        public void SetCorrectPointsValue(double? territory, long points, bool isPlayer)
        {
            Points.Set(GetCorrectPointsValue(territory, points, isPlayer));
        }

        public string GetCorrectPointsValue(double? territory, long points, bool isPlayer)
        {
            // Alliance rows show territory text, or an empty string when there is no territory;
            // their points are ignored here.
            if (!isPlayer)
            {
                return territory.HasValue ? AllianceInfoHelper.GetAllianceOccupiedTerritoryString(territory.Value) : string.Empty;
            }

            double value = points;
            // Player points become thousands rounded to one decimal, and values above 1 get the
            // thousand suffix: 12345 gives 12.3 and 1500 gives 1.5, while 900 gives 0.9 and shows
            // as 900.
            value = Math.Round(value / 1000, 1);

            return value > 1 ? string.Format("{0}{1}", value, Localizer.Instance.Localize("command-shortening-thousand")) : string.Format("{0}", points);
        }

        public void SetPlaceMode(int place, bool isUserRating)
        {
            // The top three add the Cup bit and a 0-based PlaceIndex and do not set PlaceNumber.
            if (place >= 1 && place <= 3)
            {
                AwardState.Set(AwardState.Value | (int)ShowFlags.Cup);
                PlaceIndex.Set(place - 1);
            }
            else if (isUserRating && place > MaxOwnRatingPlace)
            {
                // Every Set overload here passes false, so their rows show the plain place number
                // from place 4 on.
                PlaceNumber.Set(string.Format("{0}{1}", MaxOwnRatingPlace, "+"));
            }
            else if (isUserRating && place > MaxGlboalRatingPlace)
            {
                PlaceNumber.Set(string.Format("{0}{1}", MaxGlboalRatingPlace, "+"));
            }
            else
            {
                PlaceNumber.Set(place);
            }
        }

        public void SetPrize(int place)
        {
            // Place 0 stands for no place, so no prize is looked up.
            if (place == 0)
                return;

            // The weekly prize table is indexed from 0, so place 1 reads entry 0.
            UserPrize prize = StaticData.GetWeeklyRatingGoldMoneyPrize(place - 1);

            if(prize == null)
                return;

            if (prize.Resources != null)
            {
                if (prize.Resources.GoldMoney > 0)
                {
                    AwardState.Set(AwardState.Value | (int) ShowFlags.GoldMoney);
                    GoldMoneyValue.Set(prize.Resources.GoldMoney);
                }
                else
                {
                    // Clear the bit so a zero gold reward is never shown.
                    AwardState.Set(AwardState.Value & ~(int) ShowFlags.GoldMoney);
                }
            }

            if (prize.BlackMarketItems != null)
            {
                // Once a chest is found, later non-chest items no longer clear the bit; with
                // several chests, the last one's count and index remain.
                bool hasGemChest = false;
                foreach (var item in prize.BlackMarketItems)
                {
                    if (item.Key >= FirstGemChestItemId && item.Key <= LastGemChestItemId)
                    {
                        hasGemChest = true;
                        AwardState.Set(AwardState.Value | (int)ShowFlags.GemChest);
                        GemChestCount.Set(item.Value);
                        GemChestIndex.Set(item.Key - FirstGemChestItemId);                        
                    }
                    else if (!hasGemChest)
                    {
                        AwardState.Set(AwardState.Value & ~(int)ShowFlags.GemChest);
                    }
                }
                
            }
        }
        
        public void SetQuestBonuses(QuestBonuses bonuses)
        {
            // Only adds bits and never clears any, so earlier bits such as Bonus and Cup are kept.
            if (bonuses == null) return;

            if (bonuses.Resources != null && bonuses.Resources.GoldMoney > 0)
            {
                AwardState.Set(AwardState.Value | (int) ShowFlags.GoldMoney);
                GoldMoneyValue.Set(bonuses.Resources.GoldMoney);
            }

            if (bonuses.BlackMarketItems != null)
                foreach (var item in bonuses.BlackMarketItems)
                {
                    // Unlike SetPrize, this sets the gem chest count but leaves GemChestIndex
                    // unchanged.
                    if (item.Key >= FirstGemChestItemId &&
                        item.Key <= LastGemChestItemId)
                    {
                        AwardState.Set(AwardState.Value | (int) ShowFlags.GemChest);
                        GemChestCount.Set(item.Value);
                    }
                }

            if (bonuses.SkillPoints > 0)
            {
                AwardState.Set(AwardState.Value | (int)ShowFlags.SkillPoints);
                SkillPointsValue.Set(bonuses.SkillPoints);
            }
        }
        /// <summary>
        /// Stores the index as given; PersonalRatingContext passes the numeric RatingType value.
        /// </summary>
        public void SetRatingIcon(int index)
        {
            IconIndex.Set(index);
        }

		public override void OnClick ()
		{
			// Rows with a positive user id go to the player's avatar click; other rows, such as
			// alliance rows, fall back to the base click handling.
			if (UserNote!=null && UserNote.UserId>0)
				UserNote.OnAvatarClick();
			else
				base.OnClick ();
		}
    }
}
