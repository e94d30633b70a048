/*
 * Context for another user's info form, with a profile tab and a character-inventory tab. The
 * constructor throws if the app model is active but no static data is loaded. Initialize opens the
 * character tab and fills the inventory for the shown user id only when the game-data feature flag
 * is on; otherwise it opens the profile tab.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.UserInfo;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    public class NordsAnotherUserInfoContext : AnotherUserInfoContext
    {
        /// <summary>
        /// The order matches the contexts passed to TabsContext, so each value works as a tab
        /// index.
        /// </summary>
        private enum Tab
        {
            UserProfile,
            UserCharacter
        }

        public readonly TabsContext Tabs;
        public readonly CharacterInventoryContext CharacterInventory = new CharacterInventoryContext();
        public readonly BoolProperty UserGameDataEnabled = new BoolProperty();

        public NordsAnotherUserInfoContext()
        {
            if (AppModel.IsActive && Assets.Model.Base.Gameplay.Static.StaticData.Current == null)
                throw new InvalidOperationException("Cannot init UserInfo without StaticData");

            Tabs = new TabsContext(Profile, CharacterInventory);
        }

        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);
            bool isUserGetGameDataEnabled = AppModel.Settings.Features.GetUserGameDataEnabled;
            Tabs.Index = isUserGetGameDataEnabled ? (int)Tab.UserCharacter : (int)Tab.UserProfile;
            UserGameDataEnabled.Set(isUserGetGameDataEnabled);
            // When the flag is off, CharacterInventory is never filled.
            if (isUserGetGameDataEnabled)
                CharacterInventory.Set(user, CurrentState.UserId);
        }
    }
}
