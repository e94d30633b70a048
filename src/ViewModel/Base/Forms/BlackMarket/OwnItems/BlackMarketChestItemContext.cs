/*
 * Drives the view state of an alliance-mission chest owned by the player, which is either live and
 * usable or expired and removable. Refresh derives the expiry flag, label, button text and a
 * numeric chest state from the item. A normalized-time subscription then counts down the remaining
 * lifetime each tick until the chest runs out. UseItem branches on that same expiry flag: it
 * either removes all expired items or activates this chest, and it disables the button while the
 * command starts.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.OwnItems
{
    public class BlackMarketChestItemContext : BlackMarketItemBaseContext
    {
        #region Properties

        public readonly BoolProperty ChestExpired = new BoolProperty();
        public readonly BoolProperty ApplyButtonDisabled = new BoolProperty();
        public readonly BoolProperty ChestDataVisibility = new BoolProperty();
        public readonly IntProperty ChestState = new IntProperty();
        public readonly StringProperty TimeDuration = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty ExpiredChestQuantity = new StringProperty();

        #endregion
        
        #region Init/Subscribe

        /// <summary>
        /// Refresh needs no event source beyond normalized ticks; RefreshOnNormalized turns this
        /// subscription off once there is nothing left to count down.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Re-enables the button that UseItem disables when a command starts, so every refresh
            // after a command restores it.
            ApplyButtonDisabled.Set(false);
            
            // A chest counts as expired only when an expired quantity is present and the item is
            // expirable; RefreshOnNormalized can also set this flag to true when the lifetime runs
            // out.
            ChestExpired.Set(ExpiredQuantity.HasValue && IsExpirable);
            
            Name.Set(!ChestExpired ? BaseItem.Name : Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type5"));

            if (ExpiredQuantity.HasValue)
                ExpiredChestQuantity.Set(ExpiredQuantity.Value);

            ButtonText.SetLocalizedValue(!ChestExpired ? "forms-blackMarket-items-buttonUse" :
                "forms-blackMarket-items-ownItemsTab-deleteExpiredMissionChests");

            var chestState = 0;
            
            // Maps the four mission steps to states 0–3 and the expired chest to 4; any other item
            // id keeps the initial 0 and so looks the same as step 1.
            switch ((BlackMarketItemId)BaseItem.Id)
            {
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep1: 
                    chestState = 0;
                    break;
                    
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep2: 
                    chestState = 1;
                    break;
                    
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep3: 
                    chestState = 2;
                    break;
                    
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep4: 
                    chestState = 3;
                    break;
                    
                case BlackMarketItemId.StaticBonusPackAllianceMissionExpired: 
                    chestState = 4;
                    break;
            }
            
            ChestState.Set(chestState);
        }

        /// <summary>
        /// Stops the ticking for chests that cannot time out here: those without bonus pack data,
        /// already expired ones, or ones missing an added time or lifetime.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (BaseItem.StaticBonusPackData == null || ChestExpired || !TimeAdded.HasValue ||
                !BaseItem.LifeTime.HasValue)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            
            // Expiry is the time added plus the lifetime. For example, a chest added at 12:00 with
            // a 2-hour lifetime and a normalized time of 13:30 has 30 minutes left.
            var expireDate = TimeAdded.Value.AddSeconds(BaseItem.LifeTime.Value.TotalSeconds);

            var timeLeft = expireDate - user.Normalization.Time;

            // At zero or below, the chest is flagged expired and marked dirty so the context is
            // refreshed, and the remaining time is not formatted.
            if (timeLeft.TotalSeconds <= 0)
            {
                ChestExpired.Set(true);
                MarkAsDirty();
                return;
            }
            
            TimeDuration.Set(FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.ThreeValues));
        }

        #endregion
        

        #region Buying and using

        /// <summary>
        /// The action follows ChestExpired: an expired chest clears all expired items, and a live
        /// chest is activated.
        /// </summary>
        protected override void UseItem()
        {
            if (ChestExpired)
            {
                new RemoveAllExpiredItemsCmd()

                    .IfStarting(cmd =>
                    {
                        // Disable button
                        ApplyButtonDisabled.Set(true);
                    })

                    .IfOk(cmd =>
                    {
                        // The callback runs only after the removal succeeds; if it is null,
                        // nothing happens.
                        if (OnApplyCallback != null)
                            OnApplyCallback();
                    })

                    .Execute();
            }
            else
            {
                // Without a user item id, the command is built from the item type id alone;
                // otherwise the specific owned instance is passed along with the type id.
                var command = UserItemId == null
                    ? new ActivateBlackMarketItemCmd(BaseItem.Id)
                    : new ActivateBlackMarketItemCmd(UserItemId, BaseItem.Id, false);

                command

                    .IfStarting(cmd =>
                    {
                        // Disable button
                        ApplyButtonDisabled.Set(true);
                    })

                    .Execute();
            }
        }

        #endregion
    }
}
