/*
 * Fills a gem info panel from either a placed scene object or a bare gem type and level, pushing
 * the derived values into bindable properties. Both Set overloads reject a missing type or missing
 * gem info and then hand off to FillData. The scene-object path always allows activation and hides
 * the bonus text; the type-and-level path lets the caller choose activation and shows the text.
 * FillData checks all of its inputs before writing any property, so a failed lookup leaves the
 * previous gem's values in place.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Gems;

namespace Assets.ViewModel.Base.Popups.ActivategemPopup
{
    public class GemInfoContext : SimpleContext, ISettableContext<SceneObject>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AffectedTypes = new StringProperty();
        public readonly IntProperty AffectedTypesId = new IntProperty();
        public readonly StringProperty AffectedFunction = new StringProperty();
        public readonly GemBonusContext Bonus = new GemBonusContext();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly GemContext GemControl = new GemContext();
        public readonly IntProperty Level = new IntProperty();

        #region Implementation of ISettableContext

        public void Set(SceneObject gem)
        {
            // Null input returns silently, so the context keeps whatever it showed before.
            if (gem == null || gem.Type == null || gem.Type.GemInfo == null) return;
            FillData(gem.Type, gem.Level, true, false);
        }

        #endregion

        public void Set(Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType gemType, int gemLevel, bool gemActivationAllowed = true)
        {
            if (gemType == null || gemType.GemInfo == null) return;
            FillData(gemType, gemLevel, gemActivationAllowed, true);
        }

        private void FillData(Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType gemType, int gemLevel, bool gemActivationAllowed = true, bool showText = true)
        {
            var gemInfo = gemType.GemInfo;
            var gemSettings = gemInfo.GetLevelInfo(gemLevel);
            // Every check here comes before the first property write, so the panel is updated
            // either completely or not at all.
            if (gemSettings == null || gemSettings.Bonus == null) return;
            var bonusType = GemsHelper.GetGemBonusType(gemSettings.Bonus);
            if (bonusType == null) return;
            var affectedTypes = GemsHelper.GetAffectedTroopGroupsList(gemInfo.AffectedTypes);
            if (affectedTypes == null) return;
            BonusTypeId.Set((int) bonusType.Value);
            // Only the last affected group is used as the id: a list of [2, 5] gives 5, and an
            // empty list gives 0.
            AffectedTypesId.Set(affectedTypes.Count > 0 ? affectedTypes[affectedTypes.Count - 1] : 0);
            AffectedTypes.Set(GemsHelper.GetAffectedTypesString(affectedTypes));
            AffectedFunction.Set(GemsHelper.GetAffectedFunctionString(gemSettings.Bonus));
            GemControl.Set(new GemContext.Params {TypeId = gemType.Id, Level = gemLevel, Enabled = gemActivationAllowed});
            Name.Set(gemType.Name);
            Level.Set(gemLevel);
            // 0 means activation is allowed and 1 means it is not.
            GemActivationStateId.Set(gemActivationAllowed ? 0 : 1);

            // Bonus is filled from the type id and level rather than from the settings fetched
            // above, and showText decides whether its text appears.
            Bonus.Set(gemType.Id, gemLevel, showText);
        }
    }
}
