/*
 * Groups the three gem slots of the activation screen and decides what happens when the user picks
 * a gem. Slot ids are set on each enable from the slot-fix feature flag, matching the offset
 * GemSlotContext uses for its lock check. A picked gem goes to the first slot that is neither
 * filled nor locked. Two checks come first: whether any slot is free, and whether a gem of the
 * same type is already active.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Popups;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemsActivationControlContext : SimpleContext
    {
        public readonly GemSlotContext GemSlot1 = new GemSlotContext();
        public readonly GemSlotContext GemSlot2 = new GemSlotContext();
        public readonly GemSlotContext GemSlot3 = new GemSlotContext();

        public GemsActivationControlContext()
        {
        }

        /// <summary>
        /// Both gem matching and the lock check in each slot read these ids.
        /// </summary>
        protected override void OnEnabled()
        {
            if (AppModel.Settings.Features.IsGemSlotsFixEnabled)
            {
                GemSlot1.Id = 0;
                GemSlot2.Id = 1;
                GemSlot3.Id = 2;
            }
            else
            {
                GemSlot1.Id = 1;
                GemSlot2.Id = 2;
                GemSlot3.Id = 3;
            }
        }

        /// <summary>
        /// Clearing on disable resets each slot's gem icon and inserted flag.
        /// </summary>
        protected override void OnDisabled()
        {
            GemSlot1.Clear();
            GemSlot2.Clear();
            GemSlot3.Clear();
        }

        /// <summary>
        /// A slot counts as busy when it is filled or locked. Example: slot 1 filled, slot 2
        /// locked, slot 3 free and no active gem of this type open the activation popup for slot 3.
        /// </summary>
        public void OnGemSelected(long gemId, int gemTypeId, int gemLevel)
        {
            if ((GemSlot1.GemInserted).Value || (GemSlot1.SlotLocked).Value) //check is all slot busy
            {
                if ((GemSlot2.GemInserted).Value || (GemSlot2.SlotLocked).Value)
                {
                    if ((GemSlot3.GemInserted).Value || (GemSlot3.SlotLocked).Value)
                    {
                        // With no free slot, the user only sees the picked gem's bonuses.
                        var gemType = StaticData.GetObjectType(gemTypeId); //all slot busy -> show info about seleted gem
                        AppViewModel.Alerts.Open(PopupType.GemBonusesPopup, new GemBonusesPopupContext.State()
                        {
                            GemType = gemType,
                            GemLevel = gemLevel
                        });
                        return;
                    }
                }
            }

            System.Collections.Generic.List<SceneObject> gems;
            // The active-gem list is read through a short-lived user context that is disposed
            // before the list is searched.
            using (var userContext = AppModel.ReadUser())
            {
                gems = userContext.Gem.ActiveGems;
            }
            if (gems != null)
            {
                var similarGem = gems.FirstOrDefault(so => so.TypeId == gemTypeId);
                if (similarGem != null)
                {
                    // Activation is refused when any active gem already has the same type id,
                    // whatever its level.
                    AppViewModel.Dialogs.OpenMessageBox(string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-similarGemAlreadyActivated"), new object[0]), DialogResult.Ok, true);
                    return;
                }
            }

            // Slots are tried in the order 1, 2, 3, and the busy check above leaves at least one
            // of them free.
            if (!GemSlot1.GemInserted.Value && !GemSlot1.SlotLocked.Value) //slot 1 is Free?
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State()
                {
                    GemId = gemId,
                    SlotId = GemSlot1.Id,
                });
            }
            else if (!GemSlot2.GemInserted.Value && !GemSlot2.SlotLocked.Value) //slot 2 is Free?
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State()
                {
                    GemId = gemId,
                    SlotId = GemSlot2.Id,
                });
            }
            else if (!GemSlot3.GemInserted.Value && !GemSlot3.SlotLocked.Value) //slot 3 is Free?
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State()
                {
                    GemId = gemId,
                    SlotId = GemSlot3.Id,
                });
            }
        }
    }
}
