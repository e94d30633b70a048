/*
 * Spends one bought black-market item to activate its effect. Validate checks that the user owns
 * the item and that its static type has effect data, and caches that type. PreEdit removes the
 * item and remembers LastItemId. Edit applies the EffectItem output, raises the change event,
 * shows an activation notice and schedules a local expiry notification. Undo returns the item and
 * the id counter, so each step relies on fields the earlier steps filled in.
 */
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Effects.Commands
{
    public class ActivateEffectItemCmd : UserEditCmd<ActivateEffectItemCmd.Input, EffectItem>
    {
        public class Input
        {
            /// <summary>
            /// JSON keys "i" and "t" carry the black-market type id and the user the effect
            /// targets.
            /// </summary>
            [JsonAttribute("i")] public int TypeId;
            [JsonAttribute("t")] public long TargetUserId;
        }

	    /// <summary>
	    /// Set in Validate and read by Edit and EditOnFullUserRefresh for the activation notice, so
	    /// those need Validate to have run on this same instance.
	    /// </summary>
	    private BlackMarketItem _itemType;
	    /// <summary>
	    /// Holds whatever PreEdit removed, so that Undo can re-add it.
	    /// </summary>
	    private List<UserBlackMarketItem> _removedItems;
	    private long _lastItemId;

		public ActivateEffectItemCmd (int typeId, long targetUserId)
		{
			const string commandName = "EffectManager.ActivateEffectItem";
			var input = new Input {
				TypeId = typeId,
                TargetUserId = targetUserId,
			};

            Init(commandName, input);
		}

		protected override void Validate (UserReadContext user, Input input)
        {
            if (!user.BlackMarket.HasItems(input.TypeId))
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "Threre is no item with such id");
            }

            _itemType = StaticData.Current.BlackMarketData.GetType(input.TypeId);
            if (_itemType == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
            }

            BlackMarketEffectData effectData = _itemType.EffectData;
            if (effectData == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_ItemHasNoEffects, "Item has no effects to apply.");
            }
        }

		protected override void PreEdit (UserEditContext user, Input input)
        {
			// LastItemId is saved before RemoveItem so that Undo can restore the counter to the
			// exact earlier value.
			_lastItemId = user.BlackMarket.LastItemId;
            _removedItems = new List<UserBlackMarketItem> {
                user.BlackMarket.RemoveItem(input.TypeId)
            };
        }

        private void ScheduleEffectExpirationNotification(EffectItem effect)
        {
            // Only an effect whose active state has the Active order gets an expiry notification.
            // A missing active state, or one in another order, schedules nothing.
            if (effect.ActiveState != null && effect.ActiveState.StateOrderId == StateEffectOrderId.Active)
            {
                AppModel.LocalNotifications.ScheduleEffectExpiringNotification((int) effect.TypeId, effect.ActiveState.Until);
            }
        }

		protected override void Edit (UserEditContext user, Input input, EffectItem output)
        {
            // If an effect with the same type, owner and target already exists, its states are
            // replaced instead of a second item being added.
            user.Effect.AddOrMergeEffect(output);
            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
            user.Effect.OnEffectsChanged.Enqueue();
            user.Notifications.ItemActivated(_itemType, false);

            ScheduleEffectExpirationNotification(output);
        }

        /// <summary>
        /// Same steps as Edit but without AddOrMergeEffect, so the output effect is not inserted
        /// into the user's effects here.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, EffectItem output)
        {
            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
            user.Effect.OnEffectsChanged.Enqueue();
            user.Notifications.ItemActivated(_itemType, false);

            ScheduleEffectExpirationNotification(output);
        }

		/// <summary>
		/// Touches only the black market: the counter is restored and the removed items are
		/// re-added. The effect list is left as it is. Undo always reports success.
		/// </summary>
		protected override bool Undo (UserEditContext user, Input input)
        {
            user.BlackMarket.LastItemId = _lastItemId;
            foreach (var item in _removedItems)
            {
                user.BlackMarket.AddItem(item);
            }
            return true;
		}
	}
}
