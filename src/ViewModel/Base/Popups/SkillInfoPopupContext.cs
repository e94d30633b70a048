/*
 * Builds the view-model for a popup that describes one skill. Set reads the user and the static
 * skill data once and fills the bindable properties: level, bonuses, time, requirements and the
 * button state. Subscribe enables RefreshOnNormalized only while that skill is being upgraded, and
 * RefreshOnNormalized then keeps the remaining time current. OnClick either offers the black
 * market when the user has no skill points, or starts the improve command for the stored skill id.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Popups {
	internal class SkillInfoPopupContext : PopupContextRefreshable<TreeElement> {
		/// <summary>
		/// Taken from CurrentState.TypeId in Set; Subscribe, RefreshOnNormalized and OnClick all
		/// look the skill up by this id, so they rely on Set having stored it.
		/// </summary>
		private int _skllId;

		public readonly IntProperty SkillIconIndex = new IntProperty();
		public readonly IntProperty SkillStateId = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly BoolProperty IsMovementSpeed = new BoolProperty();
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly StringProperty Level = new StringProperty();
		public readonly BoolProperty IsDeveloped = new BoolProperty();
		public readonly BoolProperty ShowCurrentLevelInfo = new BoolProperty();
		public readonly BoolProperty ShowNextLevelInfo = new BoolProperty();
		public readonly BoolProperty ShowDuration = new BoolProperty();
		public readonly StringProperty CurrentBonusLabelText = new StringProperty();
		public readonly StringProperty CurrentBonus = new StringProperty();
		public readonly StringProperty AdditionalDescription = new StringProperty();
		public readonly StringProperty NextLevelBonusLabelText = new StringProperty();
		public readonly StringProperty NextLevelBonus = new StringProperty();
		public readonly StringProperty TimeLabelText = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		public readonly BoolProperty ShowButton = new BoolProperty();
		public readonly StringProperty RequiredLabelText = new StringProperty();
		public readonly StringProperty Required = new StringProperty();
		public readonly BoolProperty ShowRequired = new BoolProperty();
		public readonly BoolProperty IsEchelon = new BoolProperty();
		public readonly BoolProperty IsMaxLevel = new BoolProperty();

		/// <summary>
		/// The popup is closed before the point check, so it is gone in both branches. With fewer
		/// than one point, a message box offers to open the black market on the proto-crystals
		/// category, and the method returns without sending any command.
		/// </summary>
		public void OnClick() {
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent()) {
				AppViewModel.Popups.Close(PopupType.SkillInfoPopup);
				if (user.Skills.Points < 1) {
					string buttonText = Localizer.Instance.Localize("forms-blackMarket-header");
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Skill_NotEnoughSkillPoints"), DialogResult.Yes, true, (result) => {
						if (result == DialogResult.Yes) {
							AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.ProtoCrystals));
						}
					}, null, buttonText);
					return;
				}
			}
			// Reached only with at least one skill point; IfStarting closes the popup again once
			// the command starts.
			new ImproveSkillCmd(_skllId).IfStarting(cmd => AppViewModel.Popups.Close(PopupType.SkillInfoPopup)).Execute();
		}

		/// <summary>
		/// Refreshes are enabled only when the user already has the skill and its construction is
		/// in progress; an undeveloped skill (null) never subscribes.
		/// </summary>
		protected override void Subscribe(UserReadContext user) {
			var skill = user.Skills[_skllId];
			if (skill != null && skill.ConstructionInfo.IsInProgress) {
				Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user) {
			var skill = user.Skills[_skllId];
			// The timer is updated only while an upgrade is running and has a remaining time.
			// Otherwise the label is left as it is and MarkAsDirtyAndResubscribe is called
			// instead.
			if (skill != null && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime != null) {
				Time.Set(FormatHelper.GetDateTimeString(skill.ConstructionInfo.LeftTime.Value));
			} else {
				MarkAsDirtyAndResubscribe();
			}
		}

		protected override void Set() {
			base.Set();
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent()) {
				// Stored first so that this method, later refreshes and OnClick all use the same
				// id.
				_skllId = CurrentState.TypeId;
				Skill skill = user.Skills[_skllId];
				// A null skill means the user has not developed it yet; below, its level counts as
				// 0.
				if (skill == null) {
					IsDeveloped.Set(false);
				} else {
					IsDeveloped.Set(true);
				}

				Model.Base.Gameplay.Skills.SkillType skillType = Model.Base.Gameplay.Static.StaticData.Current.SkillData.GetSkillType(_skllId);

				int skillIconIndex;
				// IconUrl holds a number here; if it does not parse, SkillIconIndex keeps its
				// previous value.
				if (int.TryParse(skillType.IconUrl, out skillIconIndex)) {
					SkillIconIndex.Set(skillIconIndex);
				}

				Name.Set(skillType.Name);
				// The max level is the count of level entries. For example, a skill at level 2
				// with five LevelInfos gives level 2 and maxLevel 5; an undeveloped skill gives 0
				// of 5.
				var level = skill == null ? 0 : skill.ConstructionInfo.Level;
				var maxLevel = skillType.LevelInfos.Length;

				Level.Set(Localizer.Instance.Localize("forms-techInfo-level", level, maxLevel));

				IsMaxLevel.Set(skill != null && skill.IsMaxLevel);

				// Level 1 or more selects the "upgrade" texts for the time label and the button;
				// level 0 selects the "research" texts.
				bool inWork = level > 0;

				IsEchelon.Set(CurrentState.Echelon != null);
				CurrentBonusLabelText.Set(SkillsHelper.GetCurrentBonusText(skillType, level, IsEchelon));
				CurrentBonus.Set(SkillsHelper.GetCurrentBonusValue(skillType, level));
				AdditionalDescription.Set(SkillsHelper.GetAdditionalDescription(skillType, level));
				NextLevelBonusLabelText.Set(SkillsHelper.GetNextLevelBonusText(skillType, level, IsEchelon));
				NextLevelBonus.Set(SkillsHelper.GetNextLevelBonusValue(skillType, level));

				TimeLabelText.SetLocalizedValue(inWork ? "popup-skillInfo-upgradeTime" : "popup-skillInfo-researchTime");
				Time.Set(SkillsHelper.GetUpgradeTime(skill, skillType, level));

				SetRequirmentsData(user, skillType);

				ButtonText.SetLocalizedValue(inWork ? "popup-skillInfo-upgrade" : "popup-skillInfo-research");
				// Available only when this skill is not in progress and no skill of the user is in
				// progress, so only one upgrade runs at a time. A null list from Skills.Get()
				// counts as nothing in progress. ShowButton needs this and the helper check
				// together.
				var available = (skill == null || !skill.ConstructionInfo.IsInProgress) && (user.Skills.Get() == null || user.Skills.Get().All(s => !s.ConstructionInfo.IsInProgress));
				ShowButton.Set(SkillsHelper.IsAvailable(user, skillType, skill) && available);

				IsMovementSpeed.Set(skillType.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
				// Unlike ShowButton, this is also true at max level, even when the helper reports
				// the skill as unavailable.
				IsAvailable.Set(SkillsHelper.IsAvailable(user, skillType, skill) || level == maxLevel);
			}
		}

		/// <summary>
		/// Lists the required skills that the user lacks or has below the required level. Each
		/// entry is the skill name followed by the localized short level text, and entries are
		/// joined with ", ". When nothing is unmet, or RequiredSkills is null, ShowRequired is
		/// false and Required keeps its old text.
		/// </summary>
		private void SetRequirmentsData(UserReadContext user, Model.Base.Gameplay.Skills.SkillType skillType) {
			if (skillType.RequiredSkills != null) {
				var lz = Localizer.Instance;
				var skillData = Model.Base.Gameplay.Static.StaticData.Current.SkillData;
				var arr = skillType.RequiredSkills.Where(req => {
					var s = user.Skills[req.SkillTypeId];
					return s == null || s.ConstructionInfo.Level < req.RequiredLevel;
				}).Select(req => string.Format("{0} {1}", skillData.GetSkillType(req.SkillTypeId).Name, lz.Localize("popup-skillInfo-shortLevel", req.RequiredLevel))).ToArray();
				ShowRequired.Set(arr.Length > 0);
				if (!ShowRequired) return;

				Required.Set(string.Join(", ", arr));
			} else {
				ShowRequired.Set(false);
			}
		}
	}
}
