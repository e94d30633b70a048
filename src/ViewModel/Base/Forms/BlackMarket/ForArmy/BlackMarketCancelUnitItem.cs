/*
 * Shows a black-market item whose use leads to the Command Center, and handles buying it.
 * SetParameters sets the name and hides the storage use button. Using the item only opens the
 * Command Center form on its moving-units tab. Both purchase paths call MarkAsDirty as soon as the
 * buy command starts. Buy-and-use opens the Command Center only after the purchase succeeds.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ForArmy
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BlackMarketCancelUnitItem : BlackMarketItemBaseContext
    {
        #region Init
        
        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            StorageUseButtonVisibility.Set(false);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        #endregion

        #region Protected and Private methods

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        protected override void UseItem()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(CommandCenterContext.Tab.MovingUnits));
        }

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyAndGoCommand);
        }

        private void ExcecuteBuyCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            // MarkAsDirty is hooked to the start of the command rather than its completion, unlike
            // the boost and auto-hide items.
            cmd.IfStarting(x => MarkAsDirty()).Execute();
        }

        private void ExcecuteBuyAndGoCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            cmd.IfStarting(x => MarkAsDirty()).IfOk(x => UseItem()).Execute();
        }

        #endregion
    }
}
