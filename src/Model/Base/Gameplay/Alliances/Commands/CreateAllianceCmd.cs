/*
 * Creates an alliance for the current user. Validate rejects bad input and unmet requirements
 * before any request is sent. Edit records the returned alliance id, makes the user Leader and
 * deducts the gold price. It then calls EditOnFullUserRefresh, which caches the returned note,
 * refreshes the user's alliance data and reports the join to advertising. Because that last step
 * sits in EditOnFullUserRefresh, it runs both from Edit and wherever that override is invoked.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class CreateAllianceCmd : UserEditCmd<CreateAllianceCmd.Input, CreateAllianceCmd.Output>
    {
        /// <summary>
        /// The price is fixed at construction from current static data, so Validate and Edit use
        /// the same amount.
        /// </summary>
        private readonly Resources _price;

        public CreateAllianceCmd(string name, string shortName, string flag)
        {
            _price = Resources.FromGoldMoney(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);
            EventCategory = EventCategory.Alliance;
            Init("CreateAlliance", new Input { Name = name, ShortName = shortName, Flag = flag });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Names are checked after trimming, so a name made only of spaces is rejected. The
            // untrimmed value is the one placed in Input and sent.
            string trimmedName = input.Name.Trim();
            if (string.IsNullOrEmpty(trimmedName))
            {
                throw new ClientLogicException(ErrorCode.Alliance_InvalidName, "Invalid alliance name");
            }

            string trimmedShortName = input.ShortName.Trim();
            // The short name must be 1 to 3 characters after trimming. For example, " AB " passes
            // as "AB", while "ABCD" fails.
            if (string.IsNullOrEmpty(trimmedShortName) || trimmedShortName.Length > 3)
            {
                throw new ClientLogicException(ErrorCode.Alliance_InvalidShortName, "Invalid alliance short name");
            }

            if (user.Experience.Level < StaticData.Current.AllianceData.MinimumOwnerLevel)
            {
                throw new ClientLogicException(ErrorCode.Generic_InsufficientUserLevel, "Insufficient user level to create alliance");
            }

            if (!user.Sector.HasActiveBuilding(BuildingTypeId.BuildingIdConsulate, 1, 1))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "User should have consulate to create alliance");
            }

            // Any existing alliance id, even one still being deleted, blocks creating a new
            // alliance.
            if (user.Alliance.UserAllianceId != null)
            {
                throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");
            }

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough gold money to create alliance");
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            user.Alliance.UserAllianceId = output.AllianceId;
            user.Alliance.UserRankId = AllianceMemberRankId.Leader;
            // Deducts the same _price that Validate checked.
            user.Resources.Substract(_price);

            EditOnFullUserRefresh(user, input, output);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            AppModel.AllianceNotes.Update(output.AllianceNote);
            user.Alliance.RefreshAlliance();

            AppModel.Advertising.ReportJoinOrCreateAlliance();
        }

        public class Input
        {
            [Json("n")]
            public string Name;

            [Json("s")]
            public string ShortName;

            [Json("f")]
            public string Flag;
        }

        /// <summary>
        /// Carries the new alliance's note so it can be cached without a separate fetch.
        /// </summary>
        public class Output
        {
            [Json("i")]
            public long AllianceId;

            [Json("n")]
            public AllianceNote AllianceNote;
        }
    }
}
