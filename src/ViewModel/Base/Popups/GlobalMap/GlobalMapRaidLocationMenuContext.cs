/*
 * Drives the global-map popup for one raid location. Subscribe listens for changes to the user's
 * raid location whose id equals NoteId. Each Refresh rebuilds the view, map position, strength
 * text and attacking/defensive index from the note and its static type. When the live location
 * carries story info, Refresh also looks up the matching story step and fills the reward
 * collection. The action handler closes the popup, then opens the troops-sending form aimed at
 * this location, with an order that depends on the view built by the last Refresh.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.UserInfo;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
    public class GlobalMapRaidLocationMenuContext : GlobalMapMenuContext<RaidLocation>
    {
        public readonly Property<GlobalMapRaidLocationContext.RaidLocationView> View = new Property<GlobalMapRaidLocationContext.RaidLocationView>();
        public readonly IntProperty LocationTypeIndex = new IntProperty();
        public readonly MapPosProperty MapPos = new MapPosProperty();
        public readonly StringProperty Status = new StringProperty();

        public readonly BoolProperty IsSideMission = new BoolProperty();
        public readonly Collection<TrophyItemRegularContext> RewardCollection = new Collection<TrophyItemRegularContext>();        

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Subscribe(UserReadContext user)
        {
            // With NoteId of -1 nothing is subscribed, so location changes never trigger a refresh
            // of this popup.
            if (NoteId == -1) return;

            // The predicate lets through only events for this popup's location, so changes to
            // other raid locations are ignored.
            Subscriber.Enable<RaidLocation>(
                user.Raids.LocationChanged,
                rl => rl.Id == NoteId
            );
        }

        protected override void Refresh(UserReadContext user)
        {
            var type = StaticData.GetRaidLocationType(Note.TypeId);
            // An unknown type id returns before any property is set and before base.Refresh, so
            // the popup keeps whatever it showed before.
            if (type == null)
                return;

            View.Set(new GlobalMapRaidLocationContext.RaidLocationView
            {
                Level = Note.Level,
                Type = Note.TypeId,
                Name = type.Name,
                IsAttacking = type.KindId == RaidLocationKindId.Attacking
            });
            MapPos.Set(Note.MapPos);
            Status.Set(MakeStrengthString(Note.Strength));
            // The index is 0 for an attacking location and 1 for any other kind, for example 1 for
            // a defensive one.
            LocationTypeIndex.Set(View.Value.IsAttacking ? 0 : 1);

            // Story info and kind are read from the user's live location list rather than from
            // Note; if the location is not in that list, IsSideMission and RewardCollection keep
            // their earlier values.
            var raidLocation =
                user.Raids.Locations.FirstOrDefault(location => location.Id == NoteId);
            if (raidLocation != null)
            {
                IsSideMission.Set(raidLocation.StoryInfo != null);
                if (IsSideMission)
                {
                    var sideMission =
                        StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(
                            storyType => storyType.StoryId == raidLocation.StoryInfo.StoryId);
                    // The reward collection is replaced only when both the story type and its step
                    // are found; otherwise the previous rewards stay in place.
                    if (sideMission != null)
                    {
                        var step =
                            sideMission.Steps.FirstOrDefault(
                                storyStep => storyStep.StepId == raidLocation.StoryInfo.StepId);
                        if (step != null)
                        {
                            // Only a Defensive location takes the defensive bonus; every other
                            // kind, Attacking included, takes the attacking bonus.
                            var reward = raidLocation.KindId == RaidLocationKindId.Defensive
                                             ? step.DefensiveLocationBonus
                                             : step.AttackingLocationBonus;

                            RewardCollection.Set(user, TrophiesHelper.GetTrophyItemContexts(user, reward));
                        }
                    }
                }
            }

            base.Refresh(user);
        }

        /// <summary>
        /// Maps strength to display text: 0 gives the closed text, 1 to 4 give the shared strength
        /// label and the level-specific text joined by a space, 5 gives the not-checked text, and
        /// any other value throws. For example, 3 yields the label text, a space, then the level-3
        /// text.
        /// </summary>
        private static string MakeStrengthString(int strength)
        {
            switch (strength)
            {
                case 0:
                    return Localizer.Instance.Localize("forms-raidLocation-closed");

                case 1:
                    return string.Format("{0} {1}",
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel"),
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel-1"));

                case 2:
                    return string.Format("{0} {1}",
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel"),
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel-2"));

                case 3:
                    return string.Format("{0} {1}",
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel"),
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel-3"));

                case 4:
                    return string.Format("{0} {1}",
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel"),
                                         Localizer.Instance.Localize(
                                             "forms-radar-raidLocation-strengthLevel-4"));

                case 5:
                    return Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-notChecked");

                default:
                    throw new InvalidOperationException(
                        "Error! Strength value must be between 1 and 5");
            }
        }

        public void OnActionClicked()
        {
            // The popup is closed before the checks, so it closes even when the app is inactive or
            // no view has been built.
            ClosePopup();

            if (!AppModel.IsActive || View.Value == null)
                return;

            // The filter selects all of the current user's troops and targets this location by id
            // and object type; an attacking view sends an Attack order, any other a Reinforcement
            // order.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm,
                       new TroopsSendingContext.State()
                       {
                           FilterSettings = new TroopsFilterHelper.FilterSettings()
                           {
                               OwnerId = AppModel.UserId,
                               MapObjTypeId = MapObjectTypeId.RaidLocation,
                               TargetId = NoteId
                           },
                           Filter = new TroopsFilterHelper.Filter()
                           {
                               CategoryFilter =
                                   TroopsFilterCategories.
                                       ThisUserAll,
                               KindIdfilter =
                                   TroopsKindId.All
                           },
                           OrderId = View.Value.IsAttacking
                                         ? TroopsOrderId.Attack
                                         : TroopsOrderId.Reinforcement,
                           SelectedSectorTroopsPayload = null,
                           SelectedBunkerTroops = null,
                           FromGlobalMap = true
                       });
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
