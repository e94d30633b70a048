/*
 * View model for one slot of the skill tree. It shows a static TreeElement's skill type, the
 * user's level in that skill minus any points marked for removal, research progress and boost
 * options. ObeliskContext fills it through Set and later pushes pending removal counts through
 * SetActualData. In return the item asks the obelisk for pending counts, for the state of the
 * skills that depend on it, and for label updates. SetData recomputes every displayed flag, and
 * the order of its steps matters because the availability and removal checks read IsInProgress
 * after it is set.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Obelisk
{
	public class SkillsItemContext : ThreeElementContext, ISettableContext2<SkillsItemContext.State>
	{
		public class State
		{
			public TreeElement DataElement;
			public ObeliskContext Obelisk;
		}

		public readonly IntProperty SkillIconIndex = new IntProperty();
		public readonly BoolProperty IsMovementSpeed = new BoolProperty();
		public readonly IntProperty TypeIconIndex = new IntProperty();
		public readonly BoolProperty AvailableToDiscard = new BoolProperty();
		public readonly BoolProperty AvailableToBoost = new BoolProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();
		public int Index;

		public SkillType Type
		{
			get { return _type; }
			private set
			{
				// Null and unchanged types are ignored, so a failed lookup keeps the previous type
				// and its icons.
				if (_type == value || value == null)
					return;

				_type = value;
				SkillIconIndex.Set(SkillsHelper.GetSkillIconIndex(_type));
				Name.Set((string)_type.Name);
				TypeIconIndex.Set((int)Type.EffectTypeId);
				IsMovementSpeed.Set(Type.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
				MarkAsDirtyAndResubscribe();
			}
		}

		/// <summary>
		/// Set only when the user has this skill; IsResearchedOrInProgress treats IsNull as not
		/// researched.
		/// </summary>
		public UserRef<Skill> SkillRef;

		private int _pointsToDiscard;
		private ObeliskContext _obelisk;
		private SkillType _type;

		public void Set(UserReadContext user, State state)
		{
			DataElement = state.DataElement;
			_obelisk = state.Obelisk;
			// Picks up any removals already marked for this type before the first display.
			_pointsToDiscard = _obelisk.GetPointsToDiscard(DataElement.TypeId);

			Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);

			Skill skill = user.Skills[DataElement.TypeId];
			if (skill != null)
			{
				SkillRef.Set(user, skill);
			}

			SetData(user);
			RefreshRoutes();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable<Skill>(user.Skills.OnChanged);
			Subscriber.EnableOnNormalized(user);
		}

		/// <summary>
		/// Runs on skill changes: after redrawing, it drops this type's pending removals from the
		/// obelisk and rewrites the points label.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			SetActualData(user);
			if (Type == null)
				return;

			_obelisk.ClearDiscardPoints(Type.Id);
			_obelisk.RefreshSkillPoints(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			Skill skill = SkillRef.Get(user);
			if (skill == null)
				return;

			if (skill.ConstructionInfo.LeftTime.HasValue)
				SetTime(skill.ConstructionInfo.LeftTime.Value);

			if (IsInProgress && ForceBoost)
			{
				BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
			}
		}

		/// <summary>
		/// -1 keeps the stored pending count; 0 or more replaces it first.
		/// </summary>
		public void SetActualData(UserReadContext user, int pointsToDiscard = -1)
		{
			if (pointsToDiscard > -1)
			{
				_pointsToDiscard = pointsToDiscard;
			}
			SetData(user);
		}

		protected virtual string GetLevelString(params int[] values)
		{
			return Localizer.Instance.Localize("forms-techInfo-level", values[0], values[1]);
		}

		private void SetData(UserReadContext user)
		{
			if (DataElement != null)
			{
				Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);
			}

			if (_type == null)
				return;

			Skill skill = SkillRef.Get(user);
			// The shown level subtracts pending removals: level 4 with 1 pending shows 3 out of
			// LevelInfos.Length.
			int currentLevel = (skill == null) ? 0 : skill.ConstructionInfo.Level - _pointsToDiscard;
			int maxLevel = _type.LevelInfos.Length;

			bool isInProgress = skill != null && skill.ConstructionInfo.IsInProgress;

			Level.Set(GetLevelString(currentLevel, maxLevel));
			SetTextColor(currentLevel, maxLevel);
			IsDeveloped.Set(currentLevel > 0);
			IsInProgress.Set(isInProgress);
			// Set after IsInProgress because IsSkillAvailable reads that flag;
			// RefreshDiscardPossibility below reads it too.
			IsAvailable.Set(IsSkillAvailable(user, skill));
			IsDataExists.Set(Type != null);
			ShowTime.Set(isInProgress);
			AvailableToBoost.Set(isInProgress);
			RefreshDiscardPossibility(user);
			// True when the user has bought no time boost items, which switches the boost button
			// to a paid instant boost with a shown gold cost.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));

			if (skill != null)
			{
				if (isInProgress && ForceBoost)
				{
					BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
				}
			}
		}

		protected virtual bool IsSkillAvailable(UserReadContext user, Skill skill)
		{
			// The skill can be started only when the helper allows it and the skill is either
			// unresearched or already in progress.
			return SkillsHelper.IsAvailable(user, _type, skill) 
				&& (skill == null || skill.ConstructionInfo.Level == 0 || IsInProgress);
		}

		private void RefreshDiscardPossibility(UserReadContext user)
		{
			Skill skill = SkillRef.Get(user);

			int level = skill != null ? skill.ConstructionInfo.Level - _pointsToDiscard : 0;

			// Removal is blocked when a skill listed under this type in SkillsDependencies is
			// researched or in progress and needs at least the current level. At effective level
			// 3, an entry with Level 3 blocks removal, because removing one point would drop below
			// it; an entry with Level 2 does not.
			bool canDiscard = skill != null && _type != null
				&& level > 0 && !IsInProgress && !StaticData.Current.SkillsDependencies[_type.Id]
				.Any(i => _obelisk.IsResearchedOrInProgress(user, i.Id) && i.Level >= level);

			AvailableToDiscard.Set(canDiscard);
		}

		public void OnOpenCallback()
		{
			// The info popup is suppressed for the NonExists type and while change mode is on.
			if (_type.Id != (int) SkillTypeId.NonExists
			    && !_obelisk.ChangeModeEnabled)
			{
				AppViewModel.Popups.Open(PopupType.SkillInfoPopup, DataElement);
			}
		}

		public void OnDiscard()
		{
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				// The obelisk checks AvailableToDiscard and then refreshes every item.
				_obelisk.DiscardPoint(user, this);
			}
		}

		public void OnBoostClick()
		{
			// Without time boost items the boost is bought outright; otherwise the boost form
			// opens for skills in progress.
			if (ForceBoost)
			{
				Resources price;
				using (UserReadContext user = AppModel.ReadUser())
				{
					price = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, SkillRef.Get(user).TypeId);
				}

				// If CheckAndOpen returns false, the method stops and the purchase popup never
				// opens.
				if (!MiniBankHelper.CheckAndOpen(price))
					return;

				AppViewModel.Popups.Open(
					PopupType.PurchaseConfirmationPopup,
					PurchaseConfirmationContext.State
						.MakePurchaseConfirmation(
							price,
							new BuySkillBoostCmd(SkillRef).Execute
						)
				);
			}
			else
			{
				if (IsInProgress && _type.Id != (int)SkillTypeId.NonExists)
				{
					AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(SkillRef));
				}
			}
		}
	}
}
