/*
 * Drives the skill-tree form: it lays the static tree entries out as rows of three item contexts,
 * keeps them in step with the user's skills, and runs a change mode in which skill points are
 * marked for removal, priced and then sent. PointsToDiscardList is the shared store of pending
 * removals. Item contexts read it through GetPointsToDiscard and GetDiscardedLevel, and
 * RefreshDiscardForAll pushes it back into every item and into the points label. OnChange enters
 * change mode, DiscardPoint adds to the store, OnApply prices it and ApplyDiscard sends it;
 * OnCancel, which also runs whenever the form is enabled, clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Obelisk
{
	public class ObeliskContext : FormContext<ObeliskContext>
	{
		/// <summary>
		/// Filled once in Initialize, then searched by FindSkillTreeElementContext and walked by
		/// the refresh methods.
		/// </summary>
		public readonly Collection<SkillTreeRowContext> SkillTreeRows = new Collection<SkillTreeRowContext>();

		public readonly BoolProperty ShowHelp = new BoolProperty();
		public readonly BoolProperty ChangeModeEnabled = new BoolProperty();
		public readonly StringProperty SkillPoints = new StringProperty();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly BoolProperty EnableChangeButton = new BoolProperty();
		public readonly BoolProperty EnableFormSound = new BoolProperty();
		/// <summary>
		/// Total of pending removed points; it is recomputed only by RefreshSkillPoints while
		/// change mode is on, and OnApply reads it to decide whether anything needs paying for.
		/// </summary>
		public readonly IntProperty DiscardPointsCount = new IntProperty();

		protected bool IsInitialize;
		/// <summary>
		/// Maps a skill type id to the number of its levels marked for removal; a missing key means
		/// zero.
		/// </summary>
		protected readonly Dictionary<int, int> PointsToDiscardList = new Dictionary<int, int>();
		private int _skillPoints;

		protected override void Subscribe(UserReadContext user)
		{
			user.Skills.OnChanged.Subscribe(OnSkillsChange);
		}

		protected override void OnEnabled()
		{
			ShowHelp.Set(false);
			// Leaves change mode and drops pending removals, so each opening of the form starts
			// with nothing marked.
			OnCancel();
		}

		protected void OnSkillsChange(UserReadContext user, Skill skill)
		{
			// Only the changed skill's slot is rebuilt; its Index picks its entry back out of
			// SkillTreeData.
			SkillsItemContext item = FindSkillTreeElementContext(skill.TypeId);
			if (item != null)
			{
				item.Set(user, GetState(StaticData.Current.SkillTreeData[item.Index]));
			}
			MarkAsDirty();
		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-obelisk-title");

			if (StaticData.Current == null)
				return;
			List<SkillTreeRowContext> rows = new List<SkillTreeRowContext>();
			int maxRowIndex = 0, completed = 0;
			foreach (var value in StaticData.Current.SkillTreeData)
			{
				// X picks the slot within a row (1 to 3) and Y picks the row, both counted from 1.
				// For X=2 and Y=4 this gives slot 1 and row 3, so four rows are created and
				// rows[3].Second is filled.
				var treeRow = value.X - 1;
				var treeColumn = value.Y - 1;
				if (treeColumn > maxRowIndex)
				{
					maxRowIndex = treeColumn;
				}

				// GetRows adds every missing row up to maxRowIndex in one pass, so entries may
				// arrive in any row order.
				while (rows.Count <= maxRowIndex)
				{
					rows.AddRange(GetRows(rows.Count, maxRowIndex));
				}

				var row = rows[treeColumn];
				// Entries with X outside 1 to 3 are skipped and take no Index, so an Index matches
				// its entry's position in SkillTreeData only while every X is in that range.
				switch (treeRow)
				{
					case 0:
						row.First.Set(user, GetState(value));
						row.First.Index = completed++;
						break;
					case 1:
						row.Second.Set(user, GetState(value));
						row.Second.Index = completed++;
						break;
					case 2:
						row.Third.Set(user, GetState(value));
						row.Third.Index = completed++;
						break;
				}
			}
			SkillTreeRows.Set(rows);
		}

		protected SkillsItemContext.State GetState(TreeElement item)
		{
			var result = new SkillsItemContext.State();
			result.DataElement = item;
			result.Obelisk = this;

			return result;
		}

		protected override void Refresh(UserReadContext user)
		{
			RefreshAllSkills(user);
			// Outside an active app the locally stored setting decides; otherwise the main scene's
			// current sound state does.
			EnableFormSound.Set(!AppModel.IsActive
				? AppModel.Settings.SoundEnabledLocal != SettingState.Disabled
				: AppViewModel.MainScene.Context.IsSoundEnabled);
			RefreshSkillPoints(user);
			// OnChange checks this flag, so change mode can only be entered while the user has
			// skills.
			EnableChangeButton.Set(user.Skills.HasSkills);
		}

		/// <summary>
		/// Yields one new row for each index from count to height inclusive; count 2 and height 4
		/// give three rows.
		/// </summary>
		protected virtual IEnumerable<SkillTreeRowContext> GetRows(int count, int height)
		{
			while (count <= height)
			{
				yield return new SkillTreeRowContext();
				++count;
			}
		}

		protected virtual void RefreshAllSkills(UserReadContext user)
		{
			foreach (SkillTreeRowContext row in SkillTreeRows)
			{
				row.First.SetActualData(user);
				row.Second.SetActualData(user);
				row.Third.SetActualData(user);
			}
		}

		private void RefreshDiscardForAll(UserReadContext user)
		{
			foreach (SkillTreeRowContext row in SkillTreeRows)
			{
				RefreshDiscard(user, row.First);
				RefreshDiscard(user, row.Second);
				RefreshDiscard(user, row.Third);
			}
			RefreshSkillPoints(user);
		}

		public void RefreshDiscard(UserReadContext user, SkillsItemContext item)
		{
			// Slots without a type get 0, which overwrites any count they held, because
			// SetActualData keeps the stored count only for -1.
			item.SetActualData(user, item.Type != null ? GetPointsToDiscard(item.Type.Id) : 0);
		}

		public int GetPointsToDiscard(int typeId)
		{
			int pointsToDiscard;
			PointsToDiscardList.TryGetValue(typeId, out pointsToDiscard);

			return pointsToDiscard;
		}

		public int GetDiscardedLevel(Skill skill)
		{
			if (skill == null)
				return 0;
			int discard;
			PointsToDiscardList.TryGetValue(skill.TypeId, out discard);

			// Level the skill would have after pending removals; level 5 with 2 pending gives 3.
			return skill.ConstructionInfo.Level - discard;
		}

		public bool IsResearchedOrInProgress(UserReadContext user, int typeId)
		{
			SkillsItemContext skillTreeElementContext = FindSkillTreeElementContext(typeId);
			if (skillTreeElementContext == null || skillTreeElementContext.SkillRef.IsNull)
				return false;

			Skill skill = skillTreeElementContext.SkillRef.Get(user);
			// Judged by the level left after pending removals, so marking every level of a skill
			// stops it from blocking removals in other skills.
			return GetDiscardedLevel(skill) > 0 || skill.ConstructionInfo.IsInProgress;
		}

		private SkillsItemContext FindSkillTreeElementContext(int typeId)
		{
			// Linear scan that checks First, Second and Third in each row and returns the first
			// slot whose type id matches, or null when none does.
			foreach (SkillTreeRowContext item in SkillTreeRows)
			{
				if (item.First.Type != null && item.First.Type.Id == typeId)
				{
					return item.First;
				}
				else if (item.Second.Type != null && item.Second.Type.Id == typeId)
				{
					return item.Second;
				}
				else if (item.Third.Type != null && item.Third.Type.Id == typeId)
				{
					return item.Third;
				}
			}
			return null;
		}

		public void RefreshSkillPoints(UserReadContext user)
		{
			_skillPoints = user.Skills.Points;
			string text = Localizer.Instance.Localize("forms-obelisk-points", _skillPoints);
			// In change mode the localized text is followed by " (+2)" when two points are
			// pending.
			if (ChangeModeEnabled)
			{
				DiscardPointsCount.Set(
					PointsToDiscardList.Sum(pair => pair.Value)
				);

				text = string.Format("{0} (+{1})", text, DiscardPointsCount.Value);
			}
			SkillPoints.Set(text);
		}

		public void DiscardPoint(UserReadContext user, SkillsItemContext item)
		{
			// The item computes this flag from its effective level, its progress state and the
			// skills that depend on it, so a removal the item does not allow is ignored.
			if (!item.AvailableToDiscard)
				return;

			int typeId = item.Type.Id;
			if (PointsToDiscardList.ContainsKey(typeId))
			{
				PointsToDiscardList[typeId]++;
			}
			else
			{
				PointsToDiscardList[typeId] = 1;
			}

			// Every item is refreshed, not just this one, because lowering this skill's level can
			// change which other skills may still be removed.
			RefreshDiscardForAll(user);
			MarkAsDirty();
		}

		public void ClearAllDiscardPoints()
		{
			PointsToDiscardList.Clear();
		}

		public void ClearDiscardPoints(int typeId)
		{
			PointsToDiscardList.Remove(typeId);
		}

		public void OnHelp()
		{
			ShowHelp.Set(!ShowHelp);
		}

		public void OnChange()
		{
			if (!EnableChangeButton)
				return;

			// Set before the refreshes so that RefreshSkillPoints adds the pending total to the
			// label.
			ChangeModeEnabled.Set(true);
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				RefreshSkillPoints(user);
				RefreshDiscardForAll(user);
			}
		}

		public void OnCancel()
		{
			// Cleared before the refresh so the label written by RefreshDiscardForAll drops the
			// pending total.
			ChangeModeEnabled.Set(false);
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				ClearAllDiscardPoints();
				RefreshDiscardForAll(user);
			}
			MarkAsDirty();
		}

		public void OnApply()
		{
			// With nothing pending, applying only leaves change mode.
			if (DiscardPointsCount <= 0)
			{
				OnCancel();
				return;
			}

			ILocalizator localizer = Localizer.Instance;

			Resources price;
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				price = user.Skills.GetDiscardPrice();
			}

			// A gold price below 1 is treated as free: the user only confirms in a message box,
			// with no purchase step.
			if (Math.Abs(price.GoldMoney) < 1.0)
			{
				AppViewModel.Dialogs.OpenMessageBox(localizer.Localize("forms-obelisk-firstDiscardConfirmation"), DialogResult.Yes | DialogResult.No,
													true, result =>
															  {
																  if (result == DialogResult.Yes)
																  {
																	  ApplyDiscard();
																  }
															  });
			}
			else
			{
				using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
				{
					// If CheckAndOpen returns false, the purchase confirmation is not opened.
					if (MiniBankHelper.CheckAndOpen(user, price))
					{
						AppViewModel.Popups.Open(
							PopupType.PurchaseConfirmationPopup,
							PurchaseConfirmationContext.State.MakePurchaseConfirmation(
								price,
								ApplyDiscard)
							.ApplyText(
								localizer.Localize("popup-skillPointsDiscard-description"),
								localizer.Localize("popup-skillPointsDiscard-apply")
							)
						);
					}
				}
			}
		}

		private void ApplyDiscard()
		{
			// The command takes the pending removals as stored; once it finishes, OnCancel empties
			// them and leaves change mode.
			var discardPointsCmd = new DiscardPointsCmd(PointsToDiscardList);
			discardPointsCmd.IfFinished(cmd => {
				OnCancel(); // Clear local cache.
				MarkAsDirty();
			}).Execute();
		}
	}
}
