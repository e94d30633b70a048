using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Paid extension: the price is taken from local resources before the server answers.
    /// </summary>
    public class AllianceExtendCmd : UserEditCmd<AllianceExtendCmd.Input, Void>
    {
        private readonly AllianceExtension _extension;

        public AllianceExtendCmd(long allianceId, AllianceExtension extension)
        {
            _extension = extension;
            EventCategory = EventCategory.Alliance;
            Init("Alliance.Extend", new Input {AllianceId = allianceId, ExtensionId = extension.Id});
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Takes the price in advance so the balance shows at once; Undo gives it back if the
            // command fails.
            user.Resources.Substract(_extension.Price);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Refunds exactly what PreEdit took.
            user.Resources.Add(_extension.Price);
            return false;
        }

        public class Input
        {
            [JsonAttribute("a")]
            public long AllianceId;
            [JsonAttribute("i")]
            public int ExtensionId;
        }
    }
}
