/*
 * Holds one quest's serializable state and keeps it in sync from a newer copy. Update first lets
 * the tournament helper compare the old and new states, then copies StateId along with the timing,
 * bonus, completion, discount, selection and hide fields from other. Only when StateId actually
 * changed does it raise completion notifications and enqueue this state on
 * user.Quests.QuestStateChanged. CalcHash folds identity, state, times, bonuses and lists into one
 * int, and JSON skips LastStartedTime and Attempts.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Misc;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class QuestState : IUpdatable<QuestState>
	{
		/// <summary>
		/// Ten minutes before TimeDeadline, or null when there is no deadline; e.g. a 12:00
		/// deadline gives 11:50.
		/// </summary>
		[Json.JsonSkip]
		public DateTime? FirstDepositDeadline
		{
			get
			{
				if (this.TimeDeadline == null)
				{
					return null;
				}
				DateTime? timeDeadline = this.TimeDeadline;
				DateTime? result;
				if (timeDeadline != null)
				{
					result = new DateTime?(timeDeadline.GetValueOrDefault() - TimeSpan.FromMinutes(10.0));
				}
				else
				{
					DateTime? dateTime = default(DateTime?);
					result = dateTime;
				}
				return result;
			}
		}

		public void Update(UserEditContext user, QuestState other)
		{
			// Runs before any field is overwritten, since the check needs both the old values in
			// this and the new ones in other.
			if (TournamentHelper.CheckTournamentBonusCoeffChanges(user, this, other))
			{
				user.Notifications.TournamentBonusCoeffChanged(this);
			}
			// The flag returned here gates every notification and the enqueue below; changes to
			// other fields alone trigger neither.
			bool stateChanged = UpdatableUtils.Update(ref this.StateId, other.StateId);
			this.TimeOpened = other.TimeOpened;
			this.TimeWindowOpened = other.TimeWindowOpened;
			this.TimeStarted = other.TimeStarted;
			this.TimeDeadline = other.TimeDeadline;
			this.Bonuses = other.Bonuses;
			this.AllianceBonuses = other.AllianceBonuses;
			this.IsWindowOpened = other.IsWindowOpened;
			this.Completions = other.Completions;
			this.DiscountItems = other.DiscountItems;
			this.SelectableBonuses = other.SelectableBonuses;
			this.HideUntil = other.HideUntil;
			if (stateChanged)
			{
				if (this.StateId == QuestStateId.Completed)
				{
					// A Completed StateId alone does not notify; user.Quests.IsCompleted must also
					// agree.
					if (user.Quests.IsCompleted(this))
					{
						user.Notifications.QuestCompleted(this);
					}
					int prototypeId = this.PrototypeId;
					if (prototypeId == FluentQuestId.FinishAllTutorial)
					{
						// Finishing the tutorial quest reports to advertising and Facebook
						// tracking through AppModel.MainThread.DispatchOrEnqueue rather than
						// calling them inline.
						AppModel.MainThread.DispatchOrEnqueue("Advertising report", delegate
						{
							AppModel.Advertising.TryReportCompleteTutorial();
							AppModel.Social.Facebook.TrackingManager.LogCompleteTutorial(user.RawSocialData.SocialId);
						});
					}
				}
				user.Quests.QuestStateChanged.Enqueue(this);
			}
		}

		/// <summary>
		/// A multiply-by-397-and-xor chain in which null bonuses and lists add 0. QuestId,
		/// PrototypeId and StateId feed in, while ColorIndex, HideUntil and the JSON-skipped fields
		/// do not.
		/// </summary>
		public int CalcHash()
		{
			int hash = this.QuestId;
			hash = (hash * 397 ^ this.PrototypeId);
			hash = (hash * 397 ^ (int)this.StateId);
			hash = (hash * 397 ^ this.TimeOpened.GetHashCode());
			hash = (hash * 397 ^ this.TimeWindowOpened.GetHashCode());
			hash = (hash * 397 ^ this.TimeStarted.GetHashCode());
			hash = (hash * 397 ^ this.TimeDeadline.GetHashCode());
			hash = (hash * 397 ^ ((this.Bonuses != null) ? this.Bonuses.GetHashCode() : 0));
			hash = (hash * 397 ^ ((this.AllianceBonuses != null) ? this.AllianceBonuses.GetHashCode() : 0));
			hash = (hash * 397 ^ this.IsWindowOpened.GetHashCode());
			hash = (hash * 397 ^ ((this.Completions != null) ? UpdatableUtils.CalcHash<QuestCompletion>(this.Completions, null) : 0));
			hash = (hash * 397 ^ ((this.DiscountItems != null) ? UpdatableUtils.CalcHash<QuestDepositDiscount>(this.DiscountItems, null) : 0));
			return hash * 397 ^ ((this.SelectableBonuses != null) ? UpdatableUtils.CalcHash<SelectableBonusSlot>(this.SelectableBonuses, null) : 0);
		}

		[Json.Json("l")]
		public int QuestId;

		[Json.Json("i")]
		public int PrototypeId;

		[Json.Json("s")]
		public QuestStateId StateId;

		[Json.Json("a")]
		public DateTime TimeOpened;

		[Json.Json("z")]
		public DateTime? TimeWindowOpened;

		[Json.Json("t")]
		public DateTime? TimeStarted;

		[Json.Json("d")]
		public DateTime? TimeDeadline;

		[Json.Json("c")]
		public List<QuestCompletion> Completions;

		[Json.Json("di")]
		public List<QuestDepositDiscount> DiscountItems;

		[Json.Json("b")]
		public QuestBonuses Bonuses;

		[Json.Json("ab")]
		public QuestBonuses AllianceBonuses;

		[Json.Json("sb")]
		public List<SelectableBonusSlot> SelectableBonuses;

		[Json.Json("w")]
		public bool IsWindowOpened;

		[Json.Json("ci")]
		public int ColorIndex;

		[Json.Json("m")]
		public DateTime? HideUntil;

		[Json.JsonSkip]
		public DateTime? LastStartedTime;

		[Json.JsonSkip]
		public int Attempts;
	}
}
