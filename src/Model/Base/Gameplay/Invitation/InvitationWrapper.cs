/*
 * Gives read-only and writable views over the user's invitation data. The base constructor passes
 * the game data through UpdatableUtils.MustBeUpdatable. The read-only view exposes the invitation
 * lists, HasData and a construction block count that falls back to 0 without data. The writable
 * view creates invitation data on the first write of that count.
 */
using System.Collections.ObjectModel;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Invitation
{
    public abstract class InvitationWrapperReadOnly
    {
        protected UserGameData GameData;

        protected InvitationWrapperReadOnly(User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable<UserGameData>(user.GameData);
        }

        public ReadOnlyCollection<SocialInvitation> AcceptedInvitations
        {
            // AsReadOnly wraps the stored list, so callers cannot add or remove through it.
            get { return GameData.InvitationData.AcceptedInvitations.AsReadOnly(); }
        }

        public ReadOnlyCollection<SocialInvitation> ReachedLevelInvitations
        {
            get { return GameData.InvitationData.ReachedLevelInvitations.AsReadOnly(); }
        }

        public bool HasData { get { return GameData.InvitationData != null; } }

        public int ConstructionBlocks { get{ return HasData ? GameData.InvitationData.ConstructionBlockCount : 0; }}
    }

    public class InvitationWrapper : InvitationWrapperReadOnly
    {
        public InvitationWrapper(User user) : base(user)
        {
        }

        public new int ConstructionBlocks
        {
            get { return base.ConstructionBlocks; }
            set
            {
                // A fresh record leaves every other invitation field at its default, with null
                // lists.
                if(GameData.InvitationData == null)
                {
                    GameData.InvitationData = new UserInvitationData();
                }
                GameData.InvitationData.ConstructionBlockCount = value;
            }
        }
    }
}
