/*
 * Command that removes an obtained bonus from a bluelight state on the client and sends the state
 * id and bonus id to the server as "bluelight.removebonus". Validate finds the state and keeps it.
 * PreEdit removes the bonus and queues OnChanged only if something was removed. Undo puts the
 * bonus back based on the same flag. The later steps reuse the state kept by Validate and the flag
 * set by PreEdit, so they depend on those steps having run first on this instance.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Bluelight.Commands
{
    public class RemoveBlueLightBonusCmd: UserEditCmd<RemoveBlueLightBonusCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("i")]
            public long Id;
            [JsonAttribute("bi")]
            public BlackMarketItemId BonusId;
        }

        /// <summary>
        /// Set by PreEdit; EditOnFullUserRefresh and Undo act only when it is true, so nothing is
        /// re-raised or restored when the removal did nothing.
        /// </summary>
        private bool _removed;
        private BluelightState _state;

        public RemoveBlueLightBonusCmd(long stateId, BlackMarketItemId bonusId)
        {
            const string cmdName = "bluelight.removebonus";
            var input = new Input
                {
                    Id = stateId, 
                    BonusId = bonusId
                };
            Init(cmdName, input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _state = user.Bluelight.GetState(input.Id);
            if (_state == null)
            {
                throw new ClientLogicException("Invalid bluelight state id.");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _removed = user.Bluelight.RemoveBonus(input.Id, input.BonusId);
            if (_removed)
            {
                user.Bluelight.OnChanged.Enqueue(_state);
            }
        }

        /// <summary>
        /// After a full user refresh, the change event is queued again for the state kept in
        /// Validate.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            if (_removed)
            {
                user.Bluelight.OnChanged.Enqueue(_state);
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            if (_removed)
            {
                var state = user.Bluelight.AddBonus(input.Id, input.BonusId);
                if (state)
                {
                    user.Bluelight.OnChanged.Enqueue(_state);
                }
            }
            // The result of AddBonus only decides whether the event is queued; the method returns
            // false either way.
            return false;
        }
    }
}
