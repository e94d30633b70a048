/*
 * Keeps a per-user cache of quest states for active global events and counts tournament points
 * locally. ClearCache empties the cache so a later round of Cache calls can refill it. Cache fills
 * the mission, PvP, treasure and gift-discount slots on first match and appends every tournament;
 * SortTournamentQuests then orders tournaments by deadline. Building, technology and experience
 * events feed AddTournamentPoints, which weights points per quest and adds them to each tournament
 * completion, while ApplyTournamentStatistics adds unweighted server diffs into the same counters.
 * OpenTreasureBoxCmd packs a box id and prototype id into a user edit command.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    /// <summary>
    /// Getters are public while setters are protected or private, so only the derived wrapper
    /// changes the slots; Tournaments is never replaced but its contents are mutable.
    /// </summary>
    public abstract class GlobalEventsWrapperReadOnly
    {
        protected UserWrapper User;

        protected GlobalEventsWrapperReadOnly(UserWrapper user)
        {
            User = user;
            Tournaments = new List<QuestState>();

            StaticDiscounts = new StaticDiscounts();
        }

        /// <summary>
        /// Created once in the constructor and not replaced by anything in this file.
        /// </summary>
        public StaticDiscounts StaticDiscounts { get; private set; }

        #region Active Global Events

        public QuestState GlobalMission { get; protected set; }

        public QuestState PvP { get; protected set; }

        public QuestState Treasure { get; protected set; }

        public QuestState GiftDiscount { get; protected set; }

        public List<QuestState> Tournaments { get; private set; }

        #endregion
    }

    public class GlobalEventsWrapper : GlobalEventsWrapperReadOnly
    {
        public GlobalEventsWrapper(UserWrapper user)
            : base(user)
        {}

        #region ClearCache

        /// <summary>
        /// Очищает закэшированные глобальные эвенты на клиенте.
        /// </summary>
        public void ClearCache()
        {
            GlobalMission = null;
            PvP = null;
            Treasure = null;
            GiftDiscount = null;

            Tournaments.Clear();
        }

        #endregion

        #region Cache

        /// <summary>
        /// Each category is checked independently and the first state cached wins, so a second
        /// GlobalMission state is ignored until ClearCache. Tournaments are appended without a
        /// duplicate check, so caching the same state twice without clearing adds it twice.
        /// </summary>
        public void Cache(Quest quest, QuestState state)
        {
            if (GlobalMission == null && quest.CategoryId == QuestCategoryId.GlobalMission)
            {
                GlobalMission = state;
            }

            if (PvP == null && quest.CategoryId == QuestCategoryId.PvP)
            {
                PvP = state;
            }

            if (Treasure == null && quest.CategoryId == QuestCategoryId.Treasure)
            {
                Treasure = state;
            }

            if (GiftDiscount == null && quest.CategoryId == QuestCategoryId.GiftDiscount)
            {
                GiftDiscount = state;
            }

            if (quest.CategoryId == QuestCategoryId.Tournament)
            {
                Tournaments.Add(state);
            }
        }

        /// <summary>
        /// States without a deadline go after those with one. For example, deadlines [none, 10:00,
        /// 09:00] end up as [09:00, 10:00, none].
        /// </summary>
        public void SortTournamentQuests()
        {
            Tournaments.Sort((t1, t2) =>
            {
                if (!t1.TimeDeadline.HasValue)
                {
                    return 1;
                }
                if (!t2.TimeDeadline.HasValue)
                {
                    return -1;
                }

                return t1.TimeDeadline.Value.CompareTo(t2.TimeDeadline.Value);
            });
        }

        /// <summary>
        /// A null diff does nothing. Each tournament takes the first diff entry matching both
        /// PrototypeId and QuestId, and adds each item's value to the counter of the same stats
        /// type or creates one. For example, an existing 12 plus a diff of 3 gives 15. Unlike
        /// AddTournamentPoints there is no weighting, deadline check or clamp at zero.
        /// </summary>
        public void ApplyTournamentStatistics(List<TournamentStatistics> statisticsDiff)
        {
            if (statisticsDiff == null)
            {
                return;
            }

            foreach (var state in Tournaments)
            {
                var tournament = statisticsDiff.Find(s => s.PrototypeId == state.PrototypeId && s.QuestId == state.QuestId);
                if (tournament == null)
                {
                    continue;
                }

                foreach (var statisticsItem in tournament.Statistics)
                {
                    // A state without completions contributes nothing for any item.
                    if (state.Completions == null)
                    {
                        continue;
                    }

                    // States whose completions carry no Tournament data are skipped.
                    var completion = state.Completions.Find(c => c.Tournament != null);
                    if (completion == null)
                    {
                        continue;
                    }
                    var points = completion.Tournament.GatheredUserPoints.Find(i => i.StatsType == statisticsItem.StatsType);
                    if (points != null)
                    {
                        points.Value += statisticsItem.Value;
                    }
                    else
                    {
                        completion.Tournament.GatheredUserPoints.Add(new TournamentStatisticsItem(statisticsItem.StatsType, statisticsItem.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Level is 1-based and must lie between 1 and LevelInfos.Length, since level 1 reads
        /// LevelInfos[0]. Construction seconds divided by 600 become points, so a 3600-second build
        /// gives 6 points before per-tournament weights.
        /// </summary>
        public void BuildingFinished(SceneObject obj)
        {
            var type = obj.Type;
            if (type == null || type.BuildingInfo == null || type.SaleableInfo == null || type.SaleableInfo.LevelInfos == null || type.SaleableInfo.LevelInfos.Length == 0)
            {
                return;
            }

            var levelInfo = type.SaleableInfo.LevelInfos[obj.Level - 1];
            if (levelInfo != null)
            {
                // The 60.0 literal forces floating-point division, so 90 seconds gives 0.15 rather
                // than 0.
                AddTournamentPoints(TournamentStatsType.BuildingsFinished, levelInfo.ConstructionSeconds / 60.0 / 10);
            }
        }

        /// <summary>
        /// Same calculation as BuildingFinished, but it requires TechnologyInfo instead of
        /// BuildingInfo and counts as TechnologiesFinished.
        /// </summary>
        public void TechnologyFinished(SceneObject obj)
        {
            var type = obj.Type;
            if (type == null || type.TechnologyInfo == null || type.SaleableInfo == null || type.SaleableInfo.LevelInfos == null || type.SaleableInfo.LevelInfos.Length == 0)
            {
                return;
            }

            var levelInfo = type.SaleableInfo.LevelInfos[obj.Level - 1];
            if (levelInfo != null)
            {
                AddTournamentPoints(TournamentStatsType.TechnologiesFinished, levelInfo.ConstructionSeconds / 60.0 / 10);
            }
        }

        public void ExperienceGained(double points)
        {
            AddTournamentPoints(TournamentStatsType.ExperienceGained, points);
        }

        /// <summary>
        /// Per tournament: a deadline strictly before the normalized client time skips it, while a
        /// null deadline counts as active. A missing quest, no weight for this stats type or no
        /// completion with Tournament data also skips it.
        /// </summary>
        private void AddTournamentPoints(TournamentStatsType statsType, double points)
        {
            foreach (var state in Tournaments)
            {
                // пропускаем турниры, которые не активны на клиенте.
                if (state.TimeDeadline != null && state.TimeDeadline.Value < User.Normalization.Time)
                {
                    continue;
                }
                var quest = User.Quests[state.QuestId];
                if (quest == null)
                {
                    continue;
                }

                var weight = quest.StatisticsWeights.Find(w => w.StatsType == statsType);
                if (weight == null)
                {
                    continue;
                }

                var completion = state.Completions == null ? null : state.Completions.Find(c => c.Tournament != null);
                if (completion == null)
                {
                    continue;
                }

                // Example: 6 points with weight 0.5 adds 3 to this tournament's counter.
                var value = points * weight.Value;

                var userPoints = completion.Tournament.GatheredUserPoints.Find(i => i.StatsType == statsType);
                if (userPoints != null)
                {
                    userPoints.Value += value;
                }
                else
                {
                    userPoints = new TournamentStatisticsItem(statsType, value);
                    completion.Tournament.GatheredUserPoints.Add(userPoints);
                }
                // Clamps after adding, so negative points or weights can lower a counter but not
                // below 0. For example, 2 plus -5 becomes 0.
                if (userPoints.Value < 0)
                {
                    userPoints.Value = 0;
                }
            }
        }

        #endregion
    }

    #region OpenTreasureBoxCmd

    /// <summary>
    /// User edit command with a bool result, sent under the name OpenTreasureBox with a box id and
    /// prototype id serialized under keys b and p.
    /// </summary>
    public class OpenTreasureBoxCmd : UserEditCmd<OpenTreasureBoxCmd.Input, bool>
    {
        public class Input
        {
            [JsonAttribute("b")]
            public int BoxId;

            [JsonAttribute("p")]
            public int PrototypeId;
        }

        public OpenTreasureBoxCmd(int boxId, int prototypeId)
        {
            EventCategory = EventCategory.Quests;
            Init("OpenTreasureBox", new Input
            {
                BoxId = boxId,
                PrototypeId = prototypeId,
            });
        }
    }

    #endregion
}
