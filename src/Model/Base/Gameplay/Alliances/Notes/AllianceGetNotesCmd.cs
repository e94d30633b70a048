using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Notes
{
    /// <summary>
    /// Fetches notes about alliances by id; with syncMode the result is also stored in
    /// AppModel.AllianceNotes.
    /// </summary>
    public class AllianceGetNotesCmd : GameCmd<AllianceGetNotesCmd.Input, List<AllianceNote>>
    {
        private readonly bool _updateNotes;

        public AllianceGetNotesCmd(List<long> allianceIds, bool syncMode)
        {
            _updateNotes = syncMode;
            Init("GetAllianceNotes", new Input { AllianceIds = allianceIds });
        }

        /// <summary>
        /// With no ids the request is not sent: an empty result is returned at once.
        /// </summary>
        protected override bool OnStarting()
        {
            var ids = Request.Dto.AllianceIds;
            if (ids != null && ids.Count > 0)
                return false;
            Response.InitFromCache(new List<AllianceNote>());
            return true;
        }

        protected override void OnOk(List<AllianceNote> result)
        {
            if (result != null && _updateNotes)
                AppModel.AllianceNotes.Update(result);
        }

        public class Input
        {
            [JsonAttribute("a")]
            public List<long> AllianceIds;
        }
    }
}
