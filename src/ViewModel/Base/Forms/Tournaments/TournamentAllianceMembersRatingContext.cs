/*
 * View model for the alliance-members tab of a tournament, showing how members of the user's
 * alliance scored in the tracked quest. Set stores the quest state reference and prototype id.
 * Refresh requests member ratings from the server when the sort choice changes or nothing is
 * loaded yet. The command's callbacks mark the context dirty, so a later Refresh builds, sorts and
 * publishes the list. OnShowUser toggles between the full list and the user's own entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceMembersRatingContext : RefreshableContext, ITournamentTabContext
	{
		/// <summary>
		/// The dropdown index the loaded ratings belong to; -1 forces a reload.
		/// </summary>
		private int _lastSorting;

		private bool _findMeRequested;

		private int _questPrototypeId;

		private bool _ratingsLoaded;

		/// <summary>
		/// Stays null until Set receives a non-null reference, and while it is null Subscribe and
		/// Refresh do nothing.
		/// </summary>
		private UserRef<QuestState> _questStateRef;

		public readonly StringProperty ButtonText = new StringProperty();

		public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly DropDownContext MembersDropDown = new DropDownContext();

		public readonly global::Assets.ViewModel.Base.Common.Contextes.Core.Collection<AllianceMissionRatingItemContext> Members = new global::Assets.ViewModel.Base.Common.Contextes.Core.Collection<AllianceMissionRatingItemContext>();

		public TournamentAllianceMembersRatingContext()
		{
		}

		public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull)
			{
				return;
			}
			this._questStateRef = questStateRef;
			QuestState questState = questStateRef.Get(user);
			this._questPrototypeId = questState.PrototypeId;
			// Sorting starts at index 0, which maps to SortType.Points.
			this.MembersDropDown.Set(AllianceMissionsHelper.SortingListStrings, 0, true);
			base.MarkAsDirtyAndResubscribe();
		}

		protected override void OnEnabled()
		{
			this.MembersDropDown.OnItemSelected += new Action(this.MarkAsDirty);
			// Resetting to -1 makes the first Refresh after enabling see a changed sort index (for
			// example 0 versus -1), so it requests fresh ratings.
			this._lastSorting = -1;
			this._findMeRequested = false;
			this.ButtonText.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-showMeInRating"));
		}

		protected override void OnDisabled()
		{
			this.MembersDropDown.OnItemSelected -= new Action(this.MarkAsDirty);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (this._questStateRef.IsNull)
			{
				return;
			}
			base.Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, this._questStateRef.Get(user));
		}

		protected override void Refresh(UserReadContext user)
		{
			if (user.Alliance.IsLoading || this._questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = this._questStateRef.Get(user);
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			// The sort index is not re-read while a request is running. A change made during
			// loading is picked up by a later Refresh.
			if (this.MembersDropDown.Index != this._lastSorting && !this.IsLoading)
			{
				this._lastSorting = this.MembersDropDown.Index;
				this._ratingsLoaded = false;
			}
			if (!this._ratingsLoaded && !this.IsLoading)
			{
				this.UpdateRatingsTop(user);
			}
			// Until the server answers, the current member list stays as it is.
			if (!this._ratingsLoaded)
			{
				return;
			}
			List<AllianceMissionRatingItemContext> ratingsList = this.GetRatingsList(user, tournament);
			this.Members.Set(ratingsList);
			// The button appears only when there are ratings to show and the alliance has more
			// than one member.
			this.ShowMyButtonVisibility.Set(ratingsList != null && ratingsList.Count > 0 && user.Alliance.Membership.Members.Count() > 1);
		}

		private List<AllianceMissionRatingItemContext> GetRatingsList(UserReadContext user, QuestCompletionTournament completion)
		{
			RatingTop ratingTop = this.GetRatingTop(user);
			// Returns null, which empties Members, in several cases: the rating top is missing,
			// empty or has no item with positive points; the completion is null; or the alliance
			// has no overall points.
			if (ratingTop == null || ratingTop.Items == null || ratingTop.Items.Count == 0 || ratingTop.Items.FirstOrDefault((RatingItem i) => i.Points > 0L) == null || completion == null || completion.AllianceOverallPoints <= 0L)
			{
				return null;
			}
			List<AllianceMissionRatingItemContext> list = TournamentHelper.GetAllianceMembersRatingList(user, ratingTop, this._findMeRequested).ToList<AllianceMissionRatingItemContext>();
			// The dropdown index maps straight onto SortType, so index 2 sorts by Level. The
			// dropdown strings and the enum must stay in the same order.
			return TournamentHelper.SortAllianceRatingMembers(list, (TournamentAllianceMembersRatingContext.SortType)this.MembersDropDown.Index);
		}

		private RatingTop GetRatingTop(UserReadContext user)
		{
			if (user.Alliance == null)
			{
				return null;
			}
			// The rating to read is keyed by quest prototype and alliance id, and always taken
			// from the all-time period.
			RatingType ratingType = (RatingType)AppModel.Ratings.GetAllianceUsersRatingId(this._questPrototypeId, user.Alliance.Id);
			return AppModel.Ratings[RatingPeriod.AllTime, ratingType];
		}

		private void UpdateRatingsTop(UserReadContext user)
		{
			if (user.Alliance == null || user.Alliance.Membership == null || user.Alliance.Membership.Members == null)
			{
				return;
			}
			// Requests one entry per alliance member. IsLoading brackets the request, and only a
			// successful answer marks ratings as loaded and marks the context dirty again.
			new GetAlliancesUsersTournamentRatingCmd(user.Alliance.Membership.Members.Count(), this._questPrototypeId, user.Alliance.Id).IfStarting(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				this.IsLoading.Set(true);
			}).IfFinished(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				this.IsLoading.Set(false);
			}).IfOk(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				this._ratingsLoaded = true;
				this.MarkAsDirty();
			})
				.Execute();
		}

		/// <summary>
		/// The button text always names the action the next click will take.
		/// </summary>
		public void OnShowUser()
		{
			if (this._findMeRequested)
			{
				this.ButtonText.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));
				this._findMeRequested = false;
			}
			else
			{
				this.ButtonText.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-showAll"));
				this._findMeRequested = true;
			}
			this.MarkAsDirty();
		}

		public enum SortType
		{
			Points,
			Rank,
			Level,
			Name
		}
	}
}
