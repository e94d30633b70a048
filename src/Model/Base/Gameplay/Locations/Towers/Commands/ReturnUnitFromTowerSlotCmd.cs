/*
 * Asks the game server to take troops back out of one unit slot of a tower. The constructor builds
 * the whole request, and OnOk is empty, so success changes no local state here.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands
{
    public class ReturnUnitFromTowerSlotCmd : GameCmdNoResult<ReturnUnitFromTowerSlotCmd.Input>
    {
        public ReturnUnitFromTowerSlotCmd(long towerId, int slotId, TroopsPayload troops, bool returnAll = false)
        {
            EventCategory = EventCategory.Units;

            // The segment comes from the tower's location note, not from the caller.
            var segmentId = AppModel.LocationNotes[towerId].SegmentId;

            var cmdName = "ReturnUnitFromTowerSlot";
            var input = new Input();

            input.TowerId = towerId;
            input.SlotId = slotId;
            input.TroopsPayload = troops;
            input.ReturnAll = returnAll;

            Init(cmdName, input).SetSegment(segmentId);
        }

        protected override void OnOk()
        {
        }

        public class Input
        {
            [JsonAttribute("i")]
            public long TowerId;

            [JsonAttribute("s")]
            public int SlotId;

            [JsonAttribute("t")]
            public TroopsPayload TroopsPayload;

            /// <summary>
            /// When true, the request carries the return-everything flag, and TroopsPayload is
            /// still sent as given.
            /// </summary>
            [JsonAttribute("r")]
            public bool ReturnAll;
        }
    }
}
