/*
 * Fills the description panel of the building info form from the user and a scene object: name,
 * level text, description, extra text, and the ids used by the preview. For a built logistics
 * center below its maximum level, it also shows an extra text line and the user's construction
 * blocks. The animation flag follows the app setting each time SetDescriptionInfo runs.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingDescriptionContext : SimpleContext
    {
        public readonly BoolProperty ShowAdditionalInfo = new BoolProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ExtraText = new StringProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();

        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty(); // Used in preview widget
        public readonly IntProperty RaceId = new IntProperty();

        public readonly BoolProperty Animation = new BoolProperty();

        public readonly ResourcesContext AdditionalResources = new ResourcesContext();

        public void SetDescriptionInfo(UserReadContext user, SceneObject sceneObject)
        {
            Name.Set(sceneObject.Type.Name);
            CurrentLevel.Set(BuildingInfoHelper.GetBuildingLevelString(sceneObject));
            Text.Set(GetDescriptionText(user, sceneObject));
            ExtraText.Set(BuildingInfoHelper.GetExtraDescription(sceneObject));

            TypeId.Set(sceneObject.TypeId);
            Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(sceneObject));
            RaceId.Set(user.Character.CharacterTypeId);
            
            // All three conditions must hold. A logistics center still under construction, or one
            // already at MaxLevel, leaves the additional block hidden.
            ShowAdditionalInfo.Set(sceneObject.TypeId == BuildingTypeId.BuildingIdLogisticsCenter && sceneObject.IsBuilt && sceneObject.Level != sceneObject.MaxLevel);
            // AdditionalInfoText and AdditionalResources are not reset when the flag is false, so
            // any values from an earlier call stay in them.
            if (ShowAdditionalInfo.Value)
            {
                AdditionalInfoText.Set(Localizer.Instance.Localize("forms-buildingInfo-additionalInfoSpecialResourceAvailableQuantity"));

                // Set before SetConstructionBlocks runs, so the setting is already in place when
                // the blocks are applied.
                AdditionalResources.ConstructionBlocks.IsHideEmpty = false;
                AdditionalResources.SetConstructionBlocks(user.Invitation.ConstructionBlocks, true, string.Empty);
            }

            Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
        }

        private static string GetDescriptionText(UserReadContext user, SceneObject so)
        {
            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdHospital:
                    var discount = user.GlobalEvents.StaticDiscounts.Get(StaticDiscountTypeId.Resurrection);
                    // The extended description is used as a format string with one argument. The
                    // user's resurrection discount is used only if it exists and the experience
                    // level is at least 5. Otherwise the static default applies; for example, a
                    // level 4 user with a discount still gets the static value.
                    return string.Format(so.Type.DescriptionExteneded, (discount == null || user.Experience.Level < 5) ? StaticData.Current.ResurrectionData.StaticDiscount : discount.Value);

                case BuildingTypeId.BuildingIdLogisticsCenter:
                    // When the Facebook integration cannot be used, a separate localized key
                    // replaces the type's extended description.
                    return AppViewModel.Facebook.CanUse ? so.Type.DescriptionExteneded : Localizer.Instance.Localize("building-description-id850-china");

                default:
                    return so.Type.DescriptionExteneded;
            }
        }
    }
}
