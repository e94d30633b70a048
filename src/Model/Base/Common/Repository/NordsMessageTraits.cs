using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Messages.Data;

namespace Assets.Model.Base.Common.Repository
{
    /// <summary>
    /// Files each message under the adviser whose mail tab shows it (the group id is the
    /// AdviserTypeId): private and alliance mail under Conversations, battles under Military,
    /// deliveries under Trade, research under Scientific, alliance news under Diplomatic, the rest
    /// under Administrative.
    /// </summary>
    public class NordsMessageTraits : IMessageTraits
    {
        public int GetGroupId(Message message)
        {
            return (int)GetAdviser(message.Body.TypeId);
        }

        private static AdviserTypeId GetAdviser(MessageTypeId type)
        {
            switch (type)
            {
                case MessageTypeId.UserMessage:
                case MessageTypeId.AllianceGlobalMessage:
                    return AdviserTypeId.Conversations;
                case MessageTypeId.BattleResult:
                case MessageTypeId.ReinforcmentArrived:
                case MessageTypeId.TroopsSentBack:
                    return AdviserTypeId.Military;
                case MessageTypeId.ResourcesArrived:
                case MessageTypeId.DynamicMineResourcesArrived:
                    return AdviserTypeId.Trade;
                case MessageTypeId.TechnologyResearched:
                case MessageTypeId.DrawingPartResearched:
                case MessageTypeId.DrawingPartArrived:
                case MessageTypeId.RaidLocationAdded:
                case MessageTypeId.TeleportationSucceeded:
                case MessageTypeId.TeleportationFailed:
                case MessageTypeId.TeleportationTargetHasMoved:
                case MessageTypeId.TeleportationTargetIsInactive:
                    return AdviserTypeId.Scientific;
            }

            var value = (int)type;
            // Clan (50-53), alliance (60-69) and diplomatic (90-97) news, and accepted help (130).
            if ((value >= 50 && value < 70) || (value >= 90 && value < 100) || type == MessageTypeId.AllianceAcceptedHelpMessage)
                return AdviserTypeId.Diplomatic;

            return AdviserTypeId.Administrative;
        }
    }
}
