/*
 * Keeps one gem slot's view in step with the user's gem data: lock state, whether a gem sits in
 * the slot, the gem's display values and its bonuses. The slot is matched to gems by Id, which
 * GemsActivationControlContext assigns. Clicks open the extract popup for a filled slot or the
 * unlock popup for a locked one.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemSlotContext : RefreshableContext
    {
        public readonly BoolProperty Light = new BoolProperty();
        /// <summary>
        /// Slot number compared with each active gem's GemInfo.SlotId and with ActiveGemsCount; it
        /// starts at 0 or 1 depending on the slot-fix feature.
        /// </summary>
        public int Id { get; set; }

        public readonly BoolProperty SlotLocked = new BoolProperty();
        public readonly BoolProperty GemInserted = new BoolProperty();
        public GemContext GemControl = new GemContext();
        public readonly GemBonusContext Bonuses = new GemBonusContext();

        /// <summary>
        /// Gem found in this slot by the last Refresh, passed to the extract popup on click.
        /// </summary>
        private SceneObject _activeGem;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Gem.OnChanged);
        }

        /// <summary>
        /// Example with ActiveGemsCount 2 and no slot list: with the fix, Id 2 becomes 3 &gt; 2 and
        /// is locked; without it, Id 3 is locked and Id 2 is not.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            // An explicit activated-slot list decides first; without it, slots past the first
            // ActiveGemsCount are locked (ids start at 0 with the slot fix, else at 1), and with
            // neither the slot is unlocked.
            SlotLocked.Set((user.Gem.ActivatedSlots != null) ? !user.Gem.ActivatedSlots.Contains(Id) : user.Gem.ActiveGemsCount != null && (AppModel.Settings.Features.IsGemSlotsFixEnabled ? Id + 1 : Id) > user.Gem.ActiveGemsCount);

            _activeGem = GetActiveGem(user, Id);
            if (_activeGem == null)
            {
                // An empty slot resets the gem display and the inserted flag and skips bonuses.
                Clear();
                return;
            }
            GemInserted.Set(_activeGem != null);
            // A gem whose type has no affected types stays marked as inserted, but its display
            // values and bonuses are not updated.
            if (_activeGem.Type == null ||
                _activeGem.Type.GemInfo == null || _activeGem.Type.GemInfo.AffectedTypes == null ||
                _activeGem.Type.GemInfo.AffectedTypes.Count == 0)
            {
                return;
            }

            GemControl.Set(new GemContext.Params()
            {
                Id = _activeGem.Id,
                TypeId = _activeGem.TypeId,
                Level = _activeGem.Level,
                Enabled = true,
            });

            Bonuses.Set(_activeGem.TypeId, _activeGem.Level);
        }

        /// <summary>
        /// Returns the first active gem whose slot id matches, or null when there is no list or no
        /// match.
        /// </summary>
        private static SceneObject GetActiveGem(UserReadContext user, int slotId)
        {
            var activeGems = user.Gem.ActiveGems;
            if (activeGems == null)
            {
                return null;
            }
            foreach (var sceneObject in activeGems)
            {
                if (sceneObject.GemInfo.SlotId == slotId)
                {
                    return sceneObject;
                }
            }
            return null;
        }

        public void Clear()
        {
            GemControl.Clear();
            GemInserted.Set(false);
        }

        /// <summary>
        /// A filled slot takes precedence over a locked one, and clicking a free, unlocked slot
        /// does nothing.
        /// </summary>
        protected void OnClick()
        {
            if (GemInserted)
            {
                AppViewModel.Popups.Open(PopupType.ExtractGemPopup, new ExtractGemPopupContext.State()
                {
                    Gem = _activeGem
                });
            }
            else if (SlotLocked)
            {
                AppViewModel.Popups.Open(PopupType.UnlockGemSlotPopup, new UnlockGemSlotPopupContext.State()
                {
                    SlotId = Id
                });
            }
        }
    }
}
