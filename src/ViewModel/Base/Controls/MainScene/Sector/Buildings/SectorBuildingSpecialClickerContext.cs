/*
 * Drives the special action icon, or clicker, shown over one sector building. SubscribeBuilding
 * enables, on top of the base subscriptions, the model events tied to the building's type. On
 * refresh, UpdateDetails runs the base update, then CheckType maps the building type id to a
 * SpecialClickerType kept in CurrentType. UpdateClickers then reads that shared value to show only
 * the matching flags and fill their values. The click handlers open the form belonging to each
 * icon. CheckType must run before UpdateClickers, because UpdateClickers reads nothing but
 * CurrentType to decide.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Bioreactor;
using Assets.ViewModel.Base.Forms.Obelisk;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Forms.Virality;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    class SectorBuildingSpecialClickerContext : SectorBuildingUpgradeableContext
    {
        #region Fields

        public readonly BoolProperty RadarClickerVisibility = new BoolProperty();
        public readonly StringProperty LocationsCount = new StringProperty();
        public readonly StringProperty RaidLocationsCount = new StringProperty();

        public readonly BoolProperty FBNotDisconnected = new BoolProperty();
        public readonly BoolProperty FreeGiftsVisiility = new BoolProperty();
        public readonly BoolProperty GiftsToSendVisiility = new BoolProperty();

        public readonly BoolProperty SkillPointVisible = new BoolProperty();
        public readonly BoolProperty AltarClickerVisibility = new BoolProperty();

        /// <summary>
        /// Written only by CheckType and read by UpdateClickers. It starts as None and keeps the
        /// previous building's type until CheckType runs again.
        /// </summary>
        protected SpecialClickerType CurrentType;

        #endregion

        #region SectorBuildingUpgradeableContext overrides

        /// <summary>
        /// Adds per-type events after the base subscriptions; buildings with no case here get only
        /// the base ones. The logistics center also listens to the Facebook login event, because
        /// SetLogisticCenterClicker branches on the connection state.
        /// </summary>
        protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdResearchCenter:
                    Subscriber.Enable(user.Technologies.OnChanged);
                    break;
                case BuildingTypeId.BuildingIdIndustrialRadar:
                    Subscriber.Enable(user.Raids.LocationsChanged);
                    break;
                case BuildingTypeId.BuildingIdSkillPointCenter:
                    Subscriber.Enable(user.Skills.OnChanged);
                    break;
                case BuildingTypeId.BuildingIdLogisticsCenter:
                    Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
                    Subscriber.Enable(AppViewModel.Facebook.LoggedInEvent);
                    break;
            }
        }

        #endregion

        #region SectorBuildingContext overrides

        /// <summary>
        /// Order matters: CheckType sets CurrentType, which UpdateClickers reads. Swapping the two
        /// calls would apply the type left by the previous call.
        /// </summary>
        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            CheckType(so);
            UpdateClickers(user, so);
        }

        /// <summary>
        /// First sets every flag to whether its clicker matches the current type, which hides the
        /// icons of other types. The per-type helper then narrows the matching flag further.
        /// Research center, command center, hospital, bunker, gate and None get no helper, so every
        /// flag stays false for them.
        /// </summary>
        protected virtual void UpdateClickers(UserReadContext user, SceneObject so)
        {
            RadarClickerVisibility.Set(CurrentType == SpecialClickerType.Radar);
            SkillPointVisible.Set(CurrentType == SpecialClickerType.SkillPointCenter);
            FreeGiftsVisiility.Set(CurrentType == SpecialClickerType.LogisticCenter);
            GiftsToSendVisiility.Set(CurrentType == SpecialClickerType.LogisticCenter);
            FBNotDisconnected.Set(CurrentType == SpecialClickerType.LogisticCenter);
            AltarClickerVisibility.Set(CurrentType == SpecialClickerType.Altar);

            switch (CurrentType)
            {
                case SpecialClickerType.Altar:
                    SetAltarClicker(user);
                    break;
                case SpecialClickerType.Radar:
                    SetRadarClickerVisibility(user, so);
                    break;
                case SpecialClickerType.SkillPointCenter:
                    SetSkillsClicker(user);
                    break;
                case SpecialClickerType.LogisticCenter:
                    SetLogisticCenterClicker(user);
                    break;
                case SpecialClickerType.ResearchCenter:
                case SpecialClickerType.CommandCenter:
                case SpecialClickerType.Hospital:
                case SpecialClickerType.Bunker:
                    break;
            }
        }

        /// <summary>
        /// Maps the building type id to a clicker type. Example: a bioreactor gives Altar and an
        /// industrial radar gives Radar. An id with no direct case becomes Gate if it appears in
        /// BuildingIdsGates; otherwise it stays None.
        /// </summary>
        protected void CheckType(SceneObject so)
        {
            var type = SpecialClickerType.None;

            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdSkillPointCenter:
                    type = SpecialClickerType.SkillPointCenter;
                    break;
                case BuildingTypeId.BuildingIdLogisticsCenter:
                    type = SpecialClickerType.LogisticCenter;
                    break;
                case BuildingTypeId.BuildingIdResearchCenter:
                    type = SpecialClickerType.ResearchCenter;
                    break;
                case BuildingTypeId.BuildingIdCommandCenter:
                    type = SpecialClickerType.CommandCenter;
                    break;
                case BuildingTypeId.BuildingIdBioreactor:
                    type = SpecialClickerType.Altar;
                    break;
                case BuildingTypeId.BuildingIdHospital:
                    type = SpecialClickerType.Hospital;
                    break;
                case BuildingTypeId.BuildingIdIndustrialRadar:
                    type = SpecialClickerType.Radar;
                    break;
                case BuildingTypeId.BuildingIdBunker:
                    type = SpecialClickerType.Bunker;
                    break;
            }

            // The gate list is scanned only when no direct case matched. Each match assigns the
            // same value, so duplicate ids in the list change nothing.
            if (type == SpecialClickerType.None)
                foreach (var id in Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdsGates)
                    if (so.TypeId == id)
                        type = SpecialClickerType.Gate;

            CurrentType = type;
        }

        /// <summary>
        /// Shows the radar icon only when the building is built and there is at least one raid
        /// location or mine. Example: 0 raid locations and 3 mines on a built radar shows the icon
        /// and sets LocationsCount to "\3". With 0 and 0 the icon is hidden and neither count is
        /// written.
        /// </summary>
        private void SetRadarClickerVisibility(UserReadContext user, SceneObject so)
        {
            var raidLocCount = LocationsHelper.GetRaidLocationsCount(user);
            var locCount = LocationsHelper.GetMineCount(user);

            RadarClickerVisibility.Set(raidLocCount + locCount > 0 && so.IsBuilt);
            // The early return leaves both count properties at their last values while the icon is
            // hidden.
            if (!RadarClickerVisibility) return;

            RaidLocationsCount.Set(raidLocCount);
            LocationsCount.Set(locCount <= 0 ? string.Empty : string.Format(@"\{0}", locCount));
        }

        /// <summary>
        /// Visible when there is no conversion job, or the current job has no ConversionFinishTime,
        /// and the bioreactor exists with its InProgress flag false. A missing bioreactor always
        /// hides the icon.
        /// </summary>
        private void SetAltarClicker(UserReadContext user)
        {
            var bio = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdBioreactor);

            AltarClickerVisibility.Set((
                user.ResourcesConversion.CurrentJob == null ||
                    !user.ResourcesConversion.CurrentJob.ConversionFinishTime.HasValue)
                && (bio != null && !bio.InProgress));
        }

        /// <summary>
        /// Visible only when no skill is being researched, Points is above zero, not all skills are
        /// researched, and the skill point building exists and is not InProgress. Example: Points =
        /// 0 hides the icon whatever the other conditions are.
        /// </summary>
        private void SetSkillsClicker(UserReadContext user)
        {
            var obelisk = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdSkillPointCenter);

            SkillPointVisible.Set(!user.Skills.IsSkillResearching()
                && user.Skills.Points > 0
                && !user.Skills.AllSkillsResearched
                && (obelisk != null && !obelisk.InProgress));
        }

        /// <summary>
        /// Computes three flags and writes them together at the end. Free gifts show when a friend
        /// achievement has a prize available. Otherwise, if Facebook is connected, the send icon
        /// depends on the friend list and the invitation check, then falls back to the daily gift
        /// counters. If Facebook is not connected, FBNotDisconnected is raised only when the
        /// current auth holds Facebook credentials.
        /// </summary>
        protected void SetLogisticCenterClicker(UserReadContext user)
        {
            bool isNotLoggedIn = false;
            bool isSendGiftVisible = false;

            bool isFree =
                user.Stats.Achievements.Any(
                    (a) =>
                        ((a.TypeId == AchievementTypeId.FriendsRegistered ||
                          a.TypeId == AchievementTypeId.FriendsReached15) && a.IsPrizeAvailable)
                );
            // Written early with the achievement result, then overwritten at the end by the final
            // isFree, which the daily gift check may change.
            FreeGiftsVisiility.Set(isFree);

            if (!isFree)
            {
                if (AppViewModel.Facebook.IsConnected)
                {
                    // True when at least one friend entry is non-null with a non-empty SocialId. A
                    // null or empty list gives false.
                    bool hasNoFriends = AppModel.Social.Facebook.Friends != null &&
                                        AppModel.Social.Facebook.Friends.Any(
                                            note => note != null && !string.IsNullOrEmpty(note.SocialId));

                    // Example: with no usable friend entries (hasNoFriends false) and
                    // CheckInvitationDate true, the send icon shows and the gift counter check is
                    // skipped.
                    isSendGiftVisible = (!hasNoFriends && AppModel.Social.Facebook.CheckInvitationDate());
                    //Добавляем условие - мы можем отправить друзьям подарок или получить. Если ни то, ни другое то иконку не показываем
                    if (!isSendGiftVisible && user.Stats.FreeGifts != null)
                    {
                        // Example: 3 accepted today with 2 pending gifts gives isFree true, which
                        // forces isSendGiftVisible false below. At 10 accepted, the result is
                        // false whatever the pending count.
                        isFree = user.Stats.FreeGifts.AcceptedToday < 10 && user.Stats.FreeGifts.Gifts.Count > 0;

                        // The send icon here needs a usable friend entry, nothing left to accept,
                        // and no gift sent to any social id today.
                        isSendGiftVisible = hasNoFriends &&
                                            !isFree &&
                                            (user.Stats.FreeGifts.SentToSocialIdsToday.Count == 0);
                    }
                }
                else
                    isNotLoggedIn = AppModel.Auth.GetCurrent().FacebookCredentials != null;
            }

            
            GiftsToSendVisiility.Set(isSendGiftVisible);
            FreeGiftsVisiility.Set(isFree);
            FBNotDisconnected.Set(isNotLoggedIn);
        }

        #endregion

        #region user events

        /// <summary>
        /// Opens the radar form directly on the raid locations tab.
        /// </summary>
        public void OnClickRadarClicker()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State
            {
                TabToOpen = RadarContext.Tab.RaidLocations
            });

        }

        public void OnSkillsClick()
        {
            AppViewModel.Forms.Open(FormType.ObeliskForm);
        }

        public void OnAltarClick()
        {
            AppViewModel.Forms.Open(FormType.BioreactorForm);
        }

        public void OnFreeGiftsClick()
        {
            AppViewModel.Forms.Open(FormType.ViralityForm);
        }

        /// <summary>
        /// Passes true into the virality state, whereas OnFreeGiftsClick opens the same form
        /// without any state.
        /// </summary>
        public void OnFBClick()
        {
            AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(true));
        }



        #endregion

        #region Nested

        /// <summary>
        /// None means the building has no special clicker. Gate is reached only through the list
        /// lookup in CheckType, not through a direct case.
        /// </summary>
        public enum SpecialClickerType {None, Radar, SkillPointCenter, LogisticCenter, Altar, ResearchCenter, Hospital, CommandCenter, Bunker, Gate}

        #endregion
    }
}
