using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Gems.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Right-hand crafting panel: shows the pair of gems to merge and the next-level result, and
    /// sends the merge command.
    /// </summary>
    public class GemsCraftingControlContext : SimpleContext
    {
        private List<SceneObject> _gemsForCrafting;
        /// <summary>
        /// Set when the upgrade command starts and reset by Clear, so a second click during a
        /// running merge sends nothing.
        /// </summary>
        private bool _craftingInProgress;
        
        public GemContext GemToCraft = new GemContext();
        public GemContext GemResult = new GemContext();
        public readonly BoolProperty CraftingEnabled = new BoolProperty();
        public readonly BoolProperty GemsTypeAttack = new BoolProperty();
        public readonly StringProperty GemsTypeName = new StringProperty();
        public readonly StringProperty GemsTypeNamуResult = new StringProperty();
        public readonly GemBonusContext BonusesGems = new GemBonusContext();
        public readonly GemBonusContext BonusesGemResult = new GemBonusContext();

        public GemsCraftingControlContext()
        {
        }

        /// <summary>
        /// Always resets the in-progress flag, but leaves the slots untouched when crafting is
        /// already off, so calling it twice is cheap.
        /// </summary>
        public void Clear()
        {
            _craftingInProgress = false;
            if (!CraftingEnabled.Value)
                return;
            CraftingEnabled.Set(false);
            GemToCraft.Clear();
            GemResult.Clear();
        }

        protected void OnButtonClearClick()
        {
            Clear();
        }
        
        protected void OnButtonCraftClick()
        {
            // Blocks repeat clicks while a command is running; IfFinished calls Clear, which
            // lowers the flag again.
            if (_craftingInProgress)
                return;
            if (CraftingEnabled)
            {
                // Sends the ids of all gems GemsHelper returned for this type and level, not only
                // the clicked one.
                var cmd = new UpgradeGemCmd(_gemsForCrafting.Select(gem => gem.Id).ToArray());
                cmd
                    .IfStarting(cmd1 => { _craftingInProgress = true; })
                    .IfFinished(cmd1 => { Clear(); })
                    .Execute();
            }
        }

        /// <summary>
        /// gemId is not used here; the pair is looked up again by type and level.
        /// </summary>
        public void OnGemSelected(long gemId, int gemTypeId, int gemLevel)
        {
            // Clear runs first so a rejected selection leaves no stale pair in the slots.
            Clear();
            _gemsForCrafting = GemsHelper.GetGemIdsForCrafting(gemTypeId, gemLevel);
            // A merge needs two equal gems. Above level 5 only a notice is shown; at level 5 or
            // below the player is offered the shop.
            if (_gemsForCrafting.Count < 2)
            {
                if (gemLevel > 5)
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-notEnoughGems1"), DialogResult.Ok);
                else
                    OpenPopupWithBlackMarketOpportunity();
                
                return;
            }
            
            InsertGemsToSlots(gemTypeId, gemLevel);
        }

        /// <summary>
        /// Precondition: _gemsForCrafting holds at least two gems, so First() cannot throw.
        /// </summary>
        private void InsertGemsToSlots(int gemTypeId, int gemLevel)
        {
            var gem = _gemsForCrafting.First();
            var gemInfo = gem.Type.GemInfo;
            // LevelInfos is zero-based while levels start at 1, so level 3 reads LevelInfos[2].
            GemBonus lastGemBonus = gemInfo.LevelInfos[gem.Level - 1].Bonus;
            int resultLevel = gemLevel + 1;
            BonusesGems.Set(gemTypeId, gemLevel);
            GemsTypeName.Set(string.Format("{0} {1}", gem.Type.Name, gemLevel));
            GemToCraft.Set(GetNewGem(gemLevel, gemTypeId));
            BonusesGemResult.Set(gemTypeId, resultLevel, true);
            GemsTypeNamуResult.Set(string.Format("{0} {1}", gem.Type.Name, resultLevel));
            GemResult.Set(GetNewGem(resultLevel, gemTypeId));
            // Read from the current level's bonus; any attack bonus above zero marks the gem as an
            // attack gem.
            GemsTypeAttack.Set(lastGemBonus.AttackBonus > 0);
            // Enabled last, once both slots and their texts are filled.
            CraftingEnabled.Set(true);
        }

        private static GemContext.Params GetNewGem(int gemLevel, int typeId)
        {
            return new GemContext.Params
                {
                    Enabled = true,
                    Level = gemLevel,
                    TypeId = typeId
                };
        }

        private static void OpenPopupWithBlackMarketOpportunity()
        {
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-notEnoughGems3"),
                DialogResult.Ok | DialogResult.Yes,
                true,
                (DialogResult result)=>
                {
                    // Only the Yes button opens the shop; Ok just closes the box.
                    if (result == DialogResult.Yes)
                        AppViewModel.Forms.Open(FormType.BlackMarketForm, new Forms.BlackMarket.BlackMarketBaseContext.State(Forms.BlackMarket.Categories.GemChests));
                },
                Localizer.Instance.Localize("popups-removeGem-buttonText-goToBlackMarket"),
                null
                );
        }
    }
}
