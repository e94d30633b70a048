/*
 * Spends a bought black-market teleport item to move the user on the map, either toward a known
 * target user or to a random spot. Validate rejects the call unless the map state is at most
 * Active, the matching item is owned, and the delay since the last teleport of that kind has
 * passed. PreEdit marks the map as moving with the known target. Edit applies the Output, removing
 * the spent item and setting the new position. Undo returns the map to Active with no pending
 * target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class TeleportCmd : UserEditCmd<TeleportCmd.Input, TeleportCmd.Output>
    {
        /// <summary>
        /// Direct teleport sends the target user's id and the position the caller already knows for
        /// them. IsRandom is forced false, so Validate looks for the SectorTeleport item and
        /// applies the regular delay.
        /// </summary>
        public TeleportCmd(long targetUserId, MapPos knownTargetMapPos)
        {
            string commandName = "Teleport";
            Input input = new Input();
            input.TargetUserId = targetUserId;
            input.KnownTargetMapPos = knownTargetMapPos;
            input.IsRandom = false;
            Init(commandName, input);
        }

        /// <summary>
        /// Random teleport leaves TargetUserId at 0 and KnownTargetMapPos null, so PreEdit sets a
        /// null pending position until Edit supplies NewMapPos.
        /// </summary>
        public TeleportCmd(bool isRandom)
        {
            string commandName = "Teleport";
            Input input = new Input();
            input.IsRandom = isRandom;
            Init(commandName, input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // This relies on enum order: any state valued above Active is treated as moving or
            // inactive and is rejected.
            if (user.Map.StateId > MapStateId.Active)
            {
                throw new ClientLogicException(ErrorCode.SectorTeleportation_UserIsAlreadyMovingOrInactive, "User is already moving or inactive");
            }

            ICollection<UserBlackMarketItem> items = user.BlackMarket.BoughtItems;
            if (items == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "User has no items");
            }

            // The mode picks the item kind: SectorTeleportRandom for random, SectorTeleport
            // otherwise. Only the item's presence is checked here.
            BlackMarketItemId idToSerach = input.IsRandom ? BlackMarketItemId.SectorTeleportRandom : BlackMarketItemId.SectorTeleport;
            UserBlackMarketItem bmItem = items.FirstOrDefault(bmi => bmi.TypeId == idToSerach);
            if (bmItem == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Teleport item was not found");
            }

            // Elapsed time is taken from the normalization time, not from ServerTime.UtcNow as the
            // wrapper's countdown properties are.
            DateTime now = user.Normalization.Time;

            if (!input.IsRandom)
            {
                if (user.Map.LastTeleportationTime != null)
                {
                    // The bound is inclusive. With a 3-day delay, a last teleport exactly 3.0 days
                    // ago gives TotalDays 3 <= 3 and is still rejected, while 3.01 days passes.
                    // With no previous time there is no delay.
                    if ((now - user.Map.LastTeleportationTime.Value).TotalDays <= AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays)
                    {
                        throw new ClientLogicException(ErrorCode.SectorTeleportation_TeleportationDelayInProgress, "Teleportation delay period is not over");
                    }
                }
            }


            if (input.IsRandom)
            {
                if (user.Map.LastRandomTeleportationTime != null)
                {
                    if ((now - user.Map.LastRandomTeleportationTime.Value).TotalDays <= AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays)
                    {
                        throw new ClientLogicException(ErrorCode.SectorTeleportation_TeleportationDelayInProgress, "Teleportation delay period is not over");
                    }
                }
            }

        }

        /// <summary>
        /// Marks the map as moving and stores the known target. Each ChangingToMapPos assignment on
        /// MapWrapper also enqueues OnChangingToMapPos.
        /// </summary>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Map.StateId = MapStateId.ActiveMoving;
            user.Map.ChangingToMapPos = input.KnownTargetMapPos;
        }

        /// <summary>
        /// Removes the item named in Output and replaces the pending position with
        /// Output.NewMapPos. For random teleports this is the first non-null target.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            user.BlackMarket.RemoveItem(output.Item);
            user.Map.ChangingToMapPos = output.NewMapPos;
        }

        /// <summary>
        /// Reverses PreEdit: the state goes back to Active and the pending position is cleared,
        /// which raises OnChangingToMapPos again. The spent item is not touched here.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            user.Map.StateId = MapStateId.Active;
            user.Map.ChangingToMapPos = null;
            return false;
        }

        public class Input
        {
            [JsonAttribute("t")]
            public long TargetUserId;

            [JsonAttribute("p")]
            public MapPos KnownTargetMapPos;

            [JsonAttribute("r")]
            public bool IsRandom;
        }

        public class Output
        {
            [JsonAttribute("i")]
            public UserBlackMarketItem Item;

            [JsonAttribute("n")]
            public MapPos NewMapPos;
        }
    }
}
