/*
 * Fills the alliance info panel for one alliance id. `Set` picks the source. The user's own
 * alliance is read synchronously from the user's alliance wrapper. Any other alliance is requested
 * by an `AllianceVisitCmd`, which blocks input through the waiting view until it finishes and
 * fills the panel only on success. Both paths end in `SetAllianceAchievements`. It builds a full
 * list of enabled achievements and a short list of the top five by level, and the achievement
 * button toggles between them. The remaining handlers open related forms for the stored alliance
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Alliances;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;


namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AllianceInfoControlContext : SimpleContext
    {
        public readonly Collection<AchieveItemContext> Achievements = new Collection<AchieveItemContext>();
        public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
        public readonly StringProperty MembersQuantity = new StringProperty();
        public readonly StringProperty ShowAchButtonText = new StringProperty();
        public readonly StringProperty EmittersCount = new StringProperty();
        public readonly StringProperty NoviceInfoText = new StringProperty();
        public readonly BoolProperty ShowStatistics = new BoolProperty();
        public readonly BoolProperty ShowDiplomacy = new BoolProperty();
        public readonly BoolProperty ShowNoviceInfo = new BoolProperty();
        /// <summary>
        /// Every enabled achievement type, in static-data order; shown when the grid is expanded.
        /// </summary>
        private readonly List<AchieveItemContext> _fullList = new List<AchieveItemContext>(); 
        /// <summary>
        /// Up to five highest-level items from `_fullList`; shown when the grid is collapsed.
        /// </summary>
        private readonly List<AchieveItemContext> _shortList = new List<AchieveItemContext>();
        /// <summary>
        /// Id passed to the last `Set`; used by every navigation handler and by each achievement
        /// item.
        /// </summary>
        private long _currentAllainceId;
        /// <summary>
        /// Whether the full achievement grid is shown; each `Set` resets it to collapsed.
        /// </summary>
        private bool _gridOpened;

        /// <summary>
        /// True when the shown alliance is the user's own alliance, deciding the data source in
        /// `Set`.
        /// </summary>
        private bool _usersAlliance;


        public AllianceInfoControlContext()
        {
        }


        public void Set(UserReadContext user, long allianceId, bool canSeeStatistics, bool canSeeDiplomacy)
        {
            _usersAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;
            _currentAllainceId = allianceId;
            _gridOpened = false;
            // Matches the collapsed state set just above, so the button offers "show all".
            ShowAchButtonText.SetLocalizedValue("controls-allianceInfoControl-showAll");
            ShowStatistics.Set(canSeeStatistics);
            ShowDiplomacy.Set(canSeeDiplomacy);
            if (_usersAlliance) {
                SetOwnAllianceInfo(user);
            }
            else {
                SetForeignAllianceInfo();
            }
        }


        private void SetForeignAllianceInfo()
        {
            // Until the command succeeds, header, members, emitters and achievements keep their
            // previous values.
            var cmd = new AllianceVisitCmd(_currentAllainceId);
            cmd.IfStarting(cmdd => AppViewModel.WaitingView.SetWaitingView(
                UserEditState.Blocked))
                .IfFinished(cmdd => AppViewModel.WaitingView.SetWaitingView(
                    UserEditState.Unblocked))
                .IfOk(cmdd => {
                          var loadCmd = (AllianceVisitCmd)cmdd;
                          // The callback has no user context of its own, so it opens one for the
                          // header and achievements. It disposes that context before setting the
                          // counts.
                          using (UserReadContext user = AppModel.ReadUser()) {
                              AllianceInfoHeader.Set(user,
                                                     loadCmd.Dto.GameData,
                                                     loadCmd.Dto.Name,
                                                     loadCmd.Dto.RatingLevelPos,
                                                     loadCmd.Dto.RatingValue,
                                                     _currentAllainceId);

                              SetAllianceAchievements(user, loadCmd.Dto.GameData.AchievementData);
                          }
                          MembersQuantity.Set(loadCmd.Dto.GameData.MembershipData.Members.Count);
                          EmittersCount.Set(Localizer.Instance.Localize("forms-embassy-allianceInfo-emitters",
                                                                        loadCmd.Dto.GameData.TowerData.OccupiedTowerIds.Count));
                      }).Execute();
        }


        private void SetOwnAllianceInfo(UserReadContext user)
        {
            AllianceWrapperReadOnly alliance = user.Alliance;
            AllianceInfoHeader.Set(user,
                                   null,
                                   alliance.Name,
                                   alliance.RatingLevelPosition,
                                   alliance.RatingValue,
                                   _currentAllainceId);

            MembersQuantity.Set(alliance.Membership.Members.Count());

            var occupiedTowers = alliance.Towers.OccupiedTowerIds;
            // A null tower list counts as 0 emitters.
            EmittersCount.Set(Localizer.Instance.Localize("forms-embassy-allianceInfo-emitters",
                                                          occupiedTowers?.Count ?? 0));
            // Novice info only for trial members; when false, `NoviceInfoText` keeps its earlier
            // value.
            ShowNoviceInfo.Set(user.Alliance.UserIsTrial);
            if (ShowNoviceInfo) {
                NoviceInfoText.Set(Localizer.Instance.Localize("forms-embassyForm-noviceInformation"));
            }

            SetAllianceAchievements(user, alliance.Achievement);
        }


        /// <summary>
        /// Rebuilds both lists from the static achievement types, skipping null and disabled types.
        /// A type with no entry in `achievementData` gets a level-0, value-0 placeholder, so every
        /// enabled type appears once. The collapsed list is shown at the end.
        /// </summary>
        private void SetAllianceAchievements(UserReadContext user, AllianceAchievementData achievementData)
        {
            _fullList.Clear();
            _shortList.Clear();
            foreach (AllianceAchievementType achievementType in StaticData.Current.AllianceData.AchievementTypes
                .Where(t => t != null && !IsAchievemntDisabled((int)t.TypeId))) {
                var achieveItem = new AchieveItemContext();
                AllianceAchievement currentAchievement = achievementData.Achievements
                                                             .FirstOrDefault(a =>
                                                                             a.TypeId == achievementType.TypeId)
                                                         ?? new AllianceAchievement
                                                            {
                                                                Level = 0,
                                                                TypeId = achievementType.TypeId,
                                                                Value = 0
                                                            };
                achieveItem.Set(user, currentAchievement, _currentAllainceId);
                _fullList.Add(achieveItem);
            }
            // The short list is a sorted copy, trimmed from the end to five items. For example, 8
            // enabled types keep the five highest levels; 5 or fewer keep all. `List.Sort` is
            // unstable, so the order among equal levels is not fixed.
            _shortList.AddRange(_fullList);
            _shortList.Sort(SortAlliances);
            for (int i = _shortList.Count - 1; i >= 5; i--) {
                _shortList.RemoveAt(i);
            }
            _shortList.TrimExcess();
            Achievements.Set(_shortList);
        }


        public void OnAchievContainerClick()
        {
            // When collapsed, show the full list and the "hide" label; when expanded, show the
            // short list and "show all". The flag flips afterwards.
            Achievements.Set(!_gridOpened ? _fullList : _shortList);
            ShowAchButtonText.SetLocalizedValue(!_gridOpened ? "controls-allianceInfoControl-hide" : "controls-allianceInfoControl-showAll");
            _gridOpened = !_gridOpened;
        }


        public void OnInfoOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceInfoForm,
                                    new AllianceInfoContext.State {
                                                                      AllianceId = _currentAllainceId
                                                                  });
        }


        public void OnMembersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceMembersForm,
                                    new Members.AllianceMembersContext.State {
                                                                                  AllianceId =
                                                                                      _currentAllainceId
                                                                              });
        }


        public void OnStatisticsOpen()
        {
            // The statistics form is opened with no state, so it does not receive this alliance
            // id.
            AppViewModel.Forms.Open(FormType.AllianceStatiscticsForm, null);
        }


        public void OnEmittersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceEmittersForm,
                                    new AllianceEmittersContext.State {
                                                                          AllianceId = _currentAllainceId
                                                                      });
        }


        private int SortAlliances(AchieveItemContext c1, AchieveItemContext c2)
        {
            // Descending by level. If c2 is level 3 and c1 is level 1, the result is 1, so c1
            // sorts after c2.
            return Math.Sign(c2.Level.Value - c1.Level.Value);
        }


        private bool IsAchievemntDisabled(int aTypeId)
        {
            // A null disabled list means no type is disabled.
            return StaticData.Current.AllianceData.DisabledAchievementTypes?.Contains(aTypeId) ?? false;
        }
    }
}
