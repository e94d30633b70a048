/*
 * Asks the game server, under the command name "UserNoteManager.GetNotes", for the notes on given
 * users, alliances and locations, and stores the reply in the application model. The constructor
 * packs the three id lists and three flags into Input and passes them to Init. When OnOk receives
 * the Output, each of its three lists goes to the matching AppModel note store.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Common
{
    public class GetNotesCmd : GameCmd<GetNotesCmd.Input, GetNotesCmd.Output>
    {
        /// <summary>
        /// The three flags default to true, so a caller that passes only ids asks for occupants,
        /// alliance owners and all matching alliances.
        /// </summary>
        public GetNotesCmd(List<long> userIds, List<long> alliancesIds, List<long> locationIds, bool withOccupatns = true, bool withAllianceOwners = true, bool withAllMatchingAlliances = true)
        {
            var cmdName = "UserNoteManager.GetNotes";
            var input = new Input
            {
                UserIds = userIds,
                AllianceIds = alliancesIds,
                LocationIds = locationIds, 
                WithAllMatchingAlliances = withAllMatchingAlliances,
                WithAllianceOwners = withAllianceOwners,
                WithOccupants = withOccupatns
            };

            Init(cmdName, input);
        }

        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.LocationNotes.Update(result.LocationNotes);
        }

        /// <summary>
        /// Serialized with one-letter JSON keys via JsonAttribute, so the keys, not the field
        /// names, are what appear in the request.
        /// </summary>
        public class Input
        {
            [JsonAttribute("u")]
            public List<long> UserIds;

            [JsonAttribute("a")]
            public List<long> AllianceIds;

            [JsonAttribute("l")]
            public List<long> LocationIds;

            [JsonAttribute("o")]
            public bool WithOccupants;

            [JsonAttribute("w")]
            public bool WithAllianceOwners;

            [JsonAttribute("m")]
            public bool WithAllMatchingAlliances;
        }

        /// <summary>
        /// The reply reuses the keys "u", "a" and "l", one note list per requested id list.
        /// </summary>
        public class Output
        {
            [JsonAttribute("u")]
            public List<UserNote> UserNotes;

            [JsonAttribute("a")]
            public List<AllianceNote> AllianceNotes;

            [JsonAttribute("l")]
            public List<LocationNote> LocationNotes;
        }
    }
}
