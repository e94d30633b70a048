/*
 * Changes a member's alliance rank. Once the server agrees, the change is mirrored in the member
 * list and in the cached user note.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class ChangeRankCmd : AllianceCmd<ChangeRankCmd.Input>
    {
        private readonly Input _input;

        public ChangeRankCmd(long userId, AllianceMemberRankId rankId)
        {
            _input = new Input { UserId = userId, RankId = rankId };
            Init("Alliance.ChangeRank", _input);
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext u = AppModel.EditUser())
            {
                AllianceMember self = u.Alliance.CurrentMember;
                AllianceMember user = u.Alliance.Membership.GetMember(_input.UserId);

                // Handing Leader to someone else demotes the current leader to Deputy, both in
                // their member entry and in the user's own rank.
                if (self.RankId == AllianceMemberRankId.Leader && _input.RankId == AllianceMemberRankId.Leader)
                {
                    self.RankId = AllianceMemberRankId.Deputy;
                    u.Alliance.UserRankId = AllianceMemberRankId.Deputy;
                }

                // The note is used without a null check, so the target user's note must already be
                // cached.
                UserNote userNote = AppModel.UserNotes[_input.UserId];
                userNote.AllianceRankId = _input.RankId;

                user.RankId = _input.RankId;
                // Ranks whose enum value is at or below Deputy get CanUseAntigen set. For any
                // other rank, the existing flag keeps its previous value.
                if (_input.RankId <= AllianceMemberRankId.Deputy)
                {
                    user.CanUseAntigen = true;
                }
            }
        }

        public class Input
        {
            [Json("u")]
            public long UserId;

            [Json("r")]
            public AllianceMemberRankId RankId;
        }
    }
}
