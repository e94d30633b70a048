/*
 * Backs the popup that activates a gem into a slot, plus the gem bonus views in a second
 * namespace. Set reads the user once to find the gem laboratory and the gem. From their two levels
 * it computes the required lab level and whether activation is allowed, then fills the text, the
 * state id and the gem info. Click either runs ActivateGemCmd or opens the gems form, and closes
 * the popup in both cases. GemBonusContext turns a gem type and level into bonus rows made of
 * GemBonusItemContext, and opens a detail popup on click.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Gems.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Popups
{
    public class ActivateGemPopupContext : PopupContext<ActivateGemPopupContext.State>
    {
        public class State
        {
            public long GemId;
            public int SlotId;
        }

        private const int GemLaboratoryTypeId = 151;

        /// <summary>
        /// Written only by Set. Click relies on it and on _gemId being filled by an earlier Set
        /// that got past the checks.
        /// </summary>
        private bool _activationAllowed;
        private long _gemId;

        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly GemInfoContext GemInfo = new GemInfoContext();

        protected override void Set()
        {
            SceneObject gem;
            int requiredLevel;
            
            using (var user = AppModel.ReadUser())
            {
                var gemLab = user.Sector.GetBuildingByType(GemLaboratoryTypeId, 0);
                // Returning here or at the next check leaves every property and _activationAllowed
                // as they were. On a fresh context that is false, so Click takes the gems-form
                // branch.
                if (gemLab == null || gemLab.Type == null || gemLab.Type.BuildingInfo == null)
                {
                    return;
                }

                // requiredLevel, the permission and the id are copied out of the using block. The
                // gem object itself is still read afterwards for GemInfo.Set.
                gem = user.Gem.Gems.FirstOrDefault(so => so.Id == CurrentState.GemId);
                if (gem == null || gem.GemInfo == null)
                {
                    return;
                }

                requiredLevel = GemsHelper.GetRequiredGemLabLevel(gemLab.Level, gem.Level);
                _activationAllowed = GemsHelper.GetGemActivationState(gemLab.Level, gem.Level);
                _gemId = gem.Id;
            }

            InfoText.Set(GemsHelper.GetActivationInfoText(_activationAllowed, requiredLevel));
            ButtonText.Set(GemsHelper.GetButtonText(_activationAllowed));
            // 0 marks an allowed activation and 1 a blocked one, for the view to switch on.
            GemActivationStateId.Set(_activationAllowed ? 0 : 1);
            GemInfo.Set(gem.Type, gem.Level, _activationAllowed);
        }

        public void Click()
        {
            if (_activationAllowed)
            {
                // Uses the _gemId captured in Set together with the target slot from the state.
                new ActivateGemCmd(_gemId, CurrentState.SlotId)
                    .Execute();
            }
            else
            {
                AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State {TabToOpen = GemsFormContext.Tab.Info});
            }

            ClosePopup();
        }

        /// <summary>
        /// Both Click branches end here, so the popup closes with Close(true).
        /// </summary>
        public override void ClosePopup()
        {
            Close(true);
        }
    }
}

namespace Assets.ViewModel.Base.Popups.ActivategemPopup
{
    public class GemBonusContext : SimpleContext
    {
        private Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType _gemType;
        private int _gemLevel;

        public readonly IntProperty TroopsKindIconIndex = new IntProperty();
        public readonly StringProperty GemName = new StringProperty();
        public readonly IntProperty ControlColor = new IntProperty();
        public readonly IntProperty GemLevel = new IntProperty();
        public readonly Collection<GemBonusItemContext> BonusValues = new Collection<GemBonusItemContext>();
        
        public void Set(int gemTypeId, int gemLevel, bool showText = false)
        {
            _gemType = StaticData.GetObjectType(gemTypeId);
            _gemLevel = gemLevel;
            // gemLevel is 1-based: level 1 reads LevelInfos[0], so a level of 0, or one past the
            // table size, indexes out of range.
            var bonus = _gemType.GemInfo.LevelInfos[gemLevel - 1].Bonus;
            var groupCategoryList = GemsHelper.GetAffectedTroopGroupsList(_gemType.GemInfo.AffectedTypes);
            
            // A null troop group list stops here, before the bonus rows, icon, colour, name or
            // level are set.
            if (groupCategoryList == null)
            {
                return;
            }

            BonusValues.Set(GemsHelper.GetGroupBonusesList(bonus, showText));
            
            // The icon uses the first affected group, or 0 when the list is empty.
            var iconIndex = groupCategoryList.Count != 0 ? groupCategoryList[0] : 0;
            TroopsKindIconIndex.Set(iconIndex);
            // Colour is 0 when the bonus has a positive attack bonus, and 1 otherwise, including
            // an attack bonus of zero.
            ControlColor.Set(bonus.AttackBonus > 0 ? 0 : 1);
            GemName.Set(_gemType.Name);
            GemLevel.Set(_gemLevel);
        }
        
        /// <summary>
        /// Uses the type and level stored by Set. Before Set has run, _gemType is null.
        /// </summary>
        protected void OnClick()
        {
            AppViewModel.Alerts.Open(PopupType.GemBonusesPopup,
                new GemBonusesPopupContext.State {GemType = _gemType, GemLevel = _gemLevel});
        }
    }

    public class GemBonusItemContext : SimpleContext, ISettableContext<GemBonusItemContext.State>
    {
        public class State
        {
            public GemsHelper.GemBonusType BonusType;
            public string Value;
            public string Text;
            public Model.Base.Gameplay.Common.SceneObjectTypes.Info.GemBonus Bonuses;
        }

        public readonly StringProperty BonusValue = new StringProperty();
        public readonly StringProperty BonusName = new StringProperty();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly StringProperty TroopsTypeName = new StringProperty();

        public void Set(State state)
        {
            BonusName.Set(state.Text);
            BonusValue.Set(state.Value);
            // The bonus type enum is exposed to the view as its int value.
            BonusTypeId.Set((int)state.BonusType);
            // The troops text depends on both the bonus type and the full bonus data.
            TroopsTypeName.Set(GemsHelper.GetBonusTroopsTypeInfluence(state.BonusType, state.Bonuses));
        }
    }
}
