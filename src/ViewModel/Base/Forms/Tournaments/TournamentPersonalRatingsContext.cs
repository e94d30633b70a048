/*
 * Shows one tournament's personal leaderboard for a league picked in a drop-down. Set captures the
 * quest state, the user's league and the league rating ids, then marks the context dirty. Refresh,
 * run by the RefreshableContext base, starts two commands: one fetches the chosen league's top
 * ratings and one fetches its prize bonuses. It returns early until both have finished, and the
 * commands' success callbacks mark it dirty again. Once the data is in, Refresh fills the league
 * name, the user's place and the rating rows. ShowUserInRating and OnClickShowTop only set a flag
 * or the selected row and request another refresh.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentPersonalRatingsContext : RefreshableContext, ITournamentTabContext
	{
		/// <summary>
		/// Position of the user's league in the drop-down list, converted by GlobalEventsHelper
		/// from the league id kept in _userLeagueOriginalId.
		/// </summary>
		private int _userLeagueIdInList;

		private int _userLeagueOriginalId;

		/// <summary>
		/// Rating types indexed by drop-down position; GetSelectedRatingType reads this array with
		/// the drop-down index.
		/// </summary>
		private RatingType[] _leagueRatingIds;

		private RatingType? _leagueRatingType;

		private int _questPrototypeId;

		/// <summary>
		/// Drop-down index whose ratings were last requested; OnEnabled sets it to -1 so the next
		/// Refresh treats the selection as new unless the drop-down index is itself -1.
		/// </summary>
		private int _currentLeagueIndex;

		/// <summary>
		/// Number of top users requested for the selected league; ShowUserInRating and Refresh use
		/// it to decide whether the user appears in the loaded list.
		/// </summary>
		private int _topUsersCount;

		/// <summary>
		/// Set when the ratings command succeeds, and cleared when the drop-down index changes so
		/// that Refresh requests the new league.
		/// </summary>
		private bool _ratingsLoaded;

		/// <summary>
		/// True while the prize-bonus command runs; IsLoading does the same job for the ratings
		/// command.
		/// </summary>
		private bool _loadingInProgress;

		private BonusScale _leagueBonuses;

		private UserRef<QuestState> _questStateRef;

		/// <summary>
		/// Set by ShowUserInRating and used by the next complete Refresh, which scrolls to the
		/// user's row and then clears it.
		/// </summary>
		private bool _findMeRequested;

		public readonly StringProperty LeagueName = new StringProperty();

		public readonly StringProperty PlaceInRating = new StringProperty();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();

		public readonly DropDownContext LeagueDropDown = new DropDownContext();

		public readonly IntProperty SelectedIndex = new IntProperty();

		/// <summary>
		/// Does nothing when the reference is null or the state has no first completion with
		/// tournament data, so earlier values stay in place.
		/// </summary>
		public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = questStateRef.Get(user);
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			// Kept as a reference rather than the object, so each later read resolves it again
			// through a user context.
			_questStateRef = UserRef.Make<QuestState>(user, questState);
			_questPrototypeId = questState.PrototypeId;
			_userLeagueOriginalId = tournament.UserLeague;
			_userLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(tournament.UserLeague);
			_leagueRatingIds = AppModel.Ratings.GetGlobalMissionRatingIds(questState.PrototypeId);
			_leagueRatingType = GetSelectedRatingType();
			LeagueDropDown.Set((SmartIEnumerable<string>)GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true);
			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));
			// Needed so the base class subscribes to the new quest state and runs Refresh.
			MarkAsDirtyAndResubscribe();
		}

		protected override void Initialize(UserReadContext user)
		{
			LeagueDropDown.Set((SmartIEnumerable<string>)GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true);
		}

		protected override void OnEnabled()
		{
			LeagueDropDown.OnItemSelected += MarkAsDirty;
			// Cleared on each enable so that prizes and the top count are fetched again for the
			// current selection.
			_leagueBonuses = null;
			_topUsersCount = 0;
			_currentLeagueIndex = -1;
		}

		protected override void OnDisabled()
		{
			LeagueDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (_questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = _questStateRef.Get(user);
			// Refreshes whenever this quest state changes.
			Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, questState);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = _questStateRef.Get(user);
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			// A new selection is taken up only when no ratings request is running; otherwise it
			// waits for a later Refresh.
			if (LeagueDropDown.Index != _currentLeagueIndex && !(bool)IsLoading)
			{
				_currentLeagueIndex = LeagueDropDown.Index;
				_ratingsLoaded = false;
			}
			if (!_ratingsLoaded && !(bool)IsLoading)
			{
				UpdateRatingsTop(quest);
				// Prize bonuses are requested only when no prize request is already running.
				if (!_loadingInProgress)
				{
					UpdateLeaguePrizes(questState.PrototypeId);
				}
			}
			// Rows are built only after the ratings have arrived and no prize request is pending;
			// both commands' success callbacks call MarkAsDirty to return here.
			if (_loadingInProgress || !_ratingsLoaded)
			{
				return;
			}
			// On a find-me request, switches the drop-down to the user's own league if the user
			// falls within the top count.
			if (_findMeRequested && TournamentHelper.CheckUserInRatingTop(tournament, _topUsersCount))
			{
				LeagueDropDown.SetIndex(_userLeagueIdInList);
			}
			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));
			PlaceInRating.Set(TournamentHelper.GetUserPlaceInRatingString(tournament));
			RatingTop ratingTop = GetSelectedLeagueRating();
			// Stops when the drop-down index has no matching rating type or the model holds no
			// all-time rating for it.
			if (ratingTop == null || !_leagueRatingType.HasValue)
			{
				return;
			}
			RatingList.Set(TournamentHelper.GetTournamentRatingList(user, ratingTop, _leagueBonuses));
			// Scrolls to the user's position on a find-me request, otherwise to the top.
			SelectedIndex.Set(_findMeRequested ? tournament.UserRatingPosition : 0);
			_findMeRequested = false;
		}

		private void UpdateLeaguePrizes(int questPrototypeId)
		{
			GetTournamentRatingBonusesCmd command = new GetTournamentRatingBonusesCmd(questPrototypeId);
			command.IfStarting(cmd =>
			{
				_loadingInProgress = true;
			}).IfFinished(cmd =>
			{
				_loadingInProgress = false;
			}).IfOk(cmd =>
			{
				// The prize lookup uses the drop-down index plus one, so index 0 asks for league
				// 1.
				_leagueBonuses = AppModel.Ratings.GetTournamentUserPrize(questPrototypeId, _currentLeagueIndex + 1);
				_loadingInProgress = false;
				MarkAsDirty();
			}).Execute();
		}

		private void UpdateRatingsTop(Quest quest)
		{
			// The drop-down index is turned into a rating id, and the top count for that id is
			// taken from the quest's rating-to-bonus table.
			int ratingId = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
			_topUsersCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentUserRatingToBonuses, ratingId);
			GetUserTournamentRatingCmd command = new GetUserTournamentRatingCmd(ratingId, _topUsersCount, _questPrototypeId);
			command.IfStarting(cmd =>
			{
				IsLoading.Set(true);
			}).IfFinished(cmd =>
			{
				IsLoading.Set(false);
			}).IfOk(cmd =>
			{
				_ratingsLoaded = true;
				MarkAsDirty();
			}).Execute();
		}

		private RatingTop GetSelectedLeagueRating()
		{
			_leagueRatingType = GetSelectedRatingType();
			// Reads the all-time rating of the selected type from the model, where the ratings
			// command placed it.
			return _leagueRatingType.HasValue ? AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value] : null;
		}

		private RatingType? GetSelectedRatingType()
		{
			int index = LeagueDropDown.Index;
			// Example: with three rating ids, indices 0 to 2 map to them, while index 3 or -1
			// gives null.
			if (index < 0 || _leagueRatingIds == null || index >= _leagueRatingIds.Length)
			{
				return null;
			}
			return _leagueRatingIds[index];
		}

		public void ShowUserInRating()
		{
			QuestCompletionTournament tournament;
			using (UserReadContext user = AppModel.ReadUser())
			{
				QuestState questState = _questStateRef.Get(user);
				if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
				{
					return;
				}
				tournament = questState.Completions[0].Tournament;
			}
			// Does nothing when the user is not within the top users loaded for the league.
			if (!TournamentHelper.CheckUserInRatingTop(tournament, _topUsersCount))
			{
				return;
			}
			_findMeRequested = true;
			MarkAsDirty();
		}

		public void OnClickShowTop()
		{
			// Ignored while no rows are loaded.
			if (RatingList.Count == 0)
			{
				return;
			}
			SelectedIndex.Set(0);
			MarkAsDirty();
		}
	}
}
