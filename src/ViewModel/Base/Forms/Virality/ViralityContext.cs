/*
 * Runs the invitation and gift form opened from the logistics center building. The constructor
 * builds one tab per Tab enum value, in declaration order, so a tab's index equals its enum value.
 * Initialize finds the building, sets the title and selects the opening tab from the form's State.
 * Refresh keeps two badge counts current: received Facebook gifts and claimable friend-related
 * rewards. State's constructors decide the opening tab from the user's gift situation.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
    using System;
    using System.Linq;
    using Assets.Model.Base;
    using Assets.Model.Base.Common.SocialInteraction.Facebook;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Achievements;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Forms.BuildingInfo;

    public class ViralityContext : FormContext<ViralityContext.State>
    {
        public readonly IntProperty IncomeTabTitle = new IntProperty();
        public readonly IntProperty RewardsCount = new IntProperty();
        public readonly BoolProperty CanUseFacebook = new BoolProperty();
        public readonly TabsContextExtended Tabs;
        private UserRef<SceneObject> _objectRef;

        public ViralityContext()
        {
            // Enum.GetValues returns members ordered by value, so tabs[i] lines up with (Tab)i;
            // the cast on Tabs.Index relies on this.
            var tabTypes = (Tab[])Enum.GetValues(typeof(Tab));
            TabItem[] tabs = new TabItem[tabTypes.Length];
            for (int i = 0; i < tabTypes.Length; i++)
            {
                tabs[i] = this.CreateTab(tabTypes[i]);
            }

            this.Tabs = new TabsContextExtended(tabs);
        }

        protected override void Initialize(UserReadContext user)
        {
            this.CheckEmptyState();
            var objectRef = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdLogisticsCenter);
            // Without a logistics center the method stops here. _objectRef, the title,
            // CanUseFacebook and the tab index then stay unset.
            if (objectRef == null)
            {
                return;
            }

            this._objectRef = new UserRef<SceneObject>(user, objectRef);
            this.TitleText.Set(objectRef.Type.Name);

            this.CanUseFacebook.Set(AppViewModel.Facebook.CanUse);
            if (!AppViewModel.Facebook.CanUse)
            {
                this.CurrentState.TabToOpen = Tab.BuildingInfo; // open BI when FB is disallowed
            }

            // Casting the enum to int works as an index only because tabs were created in enum
            // order.
            this.Tabs.Index = (int)this.CurrentState.TabToOpen;
        }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
            this.Subscriber.Enable(user.Stats.OnAchievementsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Shows zero when no gift data exists or Facebook is not connected.
            this.IncomeTabTitle.Set(user.Stats.FreeGifts == null || !AppViewModel.Facebook.IsConnected ? 0 : user.Stats.FreeGifts.Gifts.Count);
            // Counts only friends-registered and friends-reached achievements whose prize can
            // still be claimed.
            this.RewardsCount.Set(user.Stats.Achievements.Count(a => (a.TypeId == AchievementTypeId.FriendsRegistered || a.TypeId == AchievementTypeId.FriendsReached15) && a.IsPrizeAvailable));
        }

        private TabItem CreateTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.BuildingInfo:
                    return this.CreateBuildingInfoTab();
                case Tab.ViralityInfo:
                    return this.CreateViralityInfoTab();
                case Tab.InvitedFriends:
                    return this.CreateInvitedFriendsTab();
                case Tab.Gifts:
                    return this.CreateGiftsTab();
                default:
                    // Reached only for a value outside the four declared tabs.
                    throw new InvalidOperationException("Tab doesn't exists");
            }
        }

        protected virtual TabItem CreateBuildingInfoTab()
        {
            var context = new BuildingInfoTabContext(false);
            // The lambda reads _objectRef when it runs, so it sees the reference assigned in
            // Initialize, or null if none was found.
            return new TabItem(context, () => context.Set(this._objectRef));
        }

        protected virtual TabItem CreateViralityInfoTab()
        {
            var context = new ViralityInfoTabContext();
            return new TabItem(context, () => context.SetBlockTitlesMode(true));
        }

        protected virtual TabItem CreateInvitedFriendsTab()
        {
            var context = new InvitedFriendsTabContext();

            return new TabItem(context);
        }

        protected virtual TabItem CreateGiftsTab()
        {
            Action callback = () => { this.Tabs.Index = this.Tabs.PreviousIndex; };
            // The callback handed to the permission check moves the form back to the tab shown
            // before.
            return new TabItem(new ViralityGiftsTabContext(), () => AppViewModel.Facebook.CheckFBPermissions(callback));
        }

        public enum Tab
        {
            BuildingInfo,
            ViralityInfo,
            InvitedFriends,
            Gifts
        }

        /// <summary>
        /// Chooses the opening tab. Initialize can still override it with BuildingInfo when
        /// Facebook cannot be used.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;

            public State() : this(false)
            {
            }

            public State(Tab tabToOpen)
            {
                this.TabToOpen = tabToOpen;
            }

            public State(bool forceOpened)
            {
                if (forceOpened)
                {
                    // A forced open goes straight to Gifts when Facebook is connected and to the
                    // info tab otherwise.
                    this.TabToOpen = AppViewModel.Facebook.IsConnected ? Tab.Gifts : Tab.ViralityInfo;

                    return;
                }

                bool hasGifts;
                // The read context is disposed when the using block ends, so it is held only for
                // this check.
                using (UserReadContext user = AppModel.ReadUser())
                {
                    // First reason to open Gifts: received gifts are waiting and Facebook is
                    // connected.
                    hasGifts = user.Stats.FreeGifts != null && AppViewModel.Facebook.IsConnected && user.Stats.FreeGifts.Gifts.Count > 0;
                    if (!hasGifts)
                    {
                        // Second reason: a logged-in user has at least one Facebook friend with a
                        // social id who has not been sent a gift today.
                        hasGifts = user.Stats.FreeGifts != null && AppModel.Social.Facebook.IsLoggedIn && AppModel.Social.Facebook.Friends != null &&
                                   AppModel.Social.Facebook.Friends.Any(f => !string.IsNullOrEmpty(f.SocialId) && !user.Stats.FreeGifts.SentToSocialIdsToday.Contains(f.SocialId));
                    }
                }

                this.TabToOpen = hasGifts ? Tab.Gifts : Tab.ViralityInfo;
            }
        }
    }
}
