/*
 * Form for viewing another player's profile. State carries the user id, and Refresh checks its
 * preconditions, sets the title and hands the id to Profile.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class AnotherUserInfoContext : FormContext<AnotherUserInfoContext.State>
    {
        public readonly AnotherUserProfileContext Profile = new AnotherUserProfileContext();

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            // Throws when the app is active without static data, or when no state was given.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new System.InvalidOperationException("Cannot init UserInfo without StaticData");
            }
            if (CurrentState == null)
            {
                throw new System.InvalidOperationException("CurrentState is null");
            }

            TitleText.SetLocalizedValue("forms-anotherUserInfo-title");
            // Profile.Set only stores the id; the profile loads its data on its own refresh.
            Profile.Set(CurrentState.UserId);
        }

        public class State
        {
            public long UserId;
        }
    }
}
