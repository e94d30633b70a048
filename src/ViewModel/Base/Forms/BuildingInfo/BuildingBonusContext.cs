/*
 * Drives one row of a building bonus display: a name, a value text, optional resource amounts and
 * visibility flags. Each Set variant fills the row for one kind of bonus. Most force both
 * visibility flags on and clear the resources. The generic Set instead derives visibility from the
 * value and the resources. SetFake fills fixed sample data and leaves IsResourceProduction as it
 * was.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.BuildingInfo {
  public class BuildingBonusContext : SimpleContext {
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty Value = new StringProperty();
    public readonly BoolProperty ValueVisibility = new BoolProperty();
    public readonly ResourcesContext Resources = new ResourcesContext();
    public readonly BoolProperty BonusVisibility = new BoolProperty();
    public readonly BoolProperty IsResourceProduction = new BoolProperty();

    public void SetFake() {
      this.Name.Set(string.Format("{0}:", "Производит"));
      this.Value.Set("150%");
      this.ValueVisibility.Set(true);
      this.Resources.Set(new Resources(100, 100, 100, 100, 0, 0, 0), string.Empty);
      this.BonusVisibility.Set(true);
    }

    public void Set(int bonus) {
      this.Name.Set(Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceBonus"));
      // Produces a signed text, e.g. bonus 15 gives "+15".
      this.Value.Set("+" + bonus);
      this.ValueVisibility.Set(true);
      this.BonusVisibility.Set(true);
      // The hide-empty flag is set before the resources are cleared with null.
      this.Resources.IsHideEmpty = true;
      this.Resources.Set(null, string.Empty);
      this.IsResourceProduction.Set(false);
    }

    public void SetGems(int level) {
      this.Name.Set(Localizer.Instance.Localize("forms-gems-maxGemsLvl"));
      this.Value.Set(level);
      this.ValueVisibility.Set(true);
      this.BonusVisibility.Set(true);
      this.Resources.IsHideEmpty = true;
      this.Resources.Set(null, string.Empty);
      this.IsResourceProduction.Set(false);
    }

    public void SetExtractorRigBonus(BuildingBonus buildingBonus) {
      // Sets PostValue on the caller's bonus object itself, so the "%" suffix stays on it after
      // this call.
      buildingBonus.PostValue = "%";
      this.Name.Set(buildingBonus.Name);
      this.Value.Set(buildingBonus.Value);
      this.ValueVisibility.Set(true);
      this.BonusVisibility.Set(true);
      this.Resources.Set(buildingBonus.Resources, buildingBonus.PostValue);
      // Titanite and uranium stay shown even when empty, unlike the other resources.
      this.Resources.Titanite.IsHideEmpty = false;
      this.Resources.Uranium.IsHideEmpty = false;
      this.IsResourceProduction.Set(false);
    }

    public void SetFunctionalBonus(BuildingBonus buildingBonus) {
      // Also sets PostValue on the caller's object, although the resources are cleared below.
      buildingBonus.PostValue = "%";
      this.Name.Set(buildingBonus.Name);
      this.Value.Set(buildingBonus.Value);
      this.ValueVisibility.Set(true);
      this.BonusVisibility.Set(true);
      this.IsResourceProduction.Set(false);
      this.Resources.IsHideEmpty = true;
      this.Resources.Set(null, string.Empty);
    }

    public void Set(BuildingBonus buildingBonus, bool isResourceProduction) {
      this.Name.Set(buildingBonus.Name);
      this.Value.Set(buildingBonus.Value);
      // The value is shown only when its text is not null or empty.
      this.ValueVisibility.Set(!string.IsNullOrEmpty(this.Value.Value));
      this.Resources.Set(buildingBonus.Resources, buildingBonus.PostValue);
      // Shows the row when either the resources or the value is visible.
      this.BonusVisibility.Set(this.Resources.IsVisible || this.ValueVisibility);
      this.IsResourceProduction.Set(isResourceProduction);
      // Unlike the other variants, the hide-empty flag is set after the resources are filled.
      this.Resources.IsHideEmpty = true;
    }
  }
}
