/*
 * View model for the alliance league tab of a tournament. Set derives the alliance's league, the
 * rating ids of all leagues and how many top alliances the alliance's league shows. From then on
 * the league dropdown drives Refresh: a changed selection fires a server request for that league's
 * top and a request for its prize scale. Each callback marks the context dirty, so a later Refresh
 * builds the list, filtered by the search text. ShowMyAllianceRating asks Refresh to jump to the
 * alliance's own league and position.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceRatingsContext : RefreshableContext, ITournamentTabContext
	{
		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();

		public readonly StringProperty LeagueName = new StringProperty();

		public readonly StringProperty PlaceInRating = new StringProperty();

		public readonly StringProperty SearchText = new StringProperty();

		public readonly BoolProperty NoRatingsMessage = new BoolProperty();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly BoolProperty ShowMyAllianceButton = new BoolProperty();

		public readonly DropDownContext LeagueDropDown = new DropDownContext();

		public readonly IntProperty SelectedIndex = new IntProperty();

		private bool _searchInProgress;

		private string _searchString = string.Empty;

		private RatingType[] _leagueRatingIds;

		private RatingType? _leagueRatingType;

		/// <summary>
		/// The dropdown position of the alliance's league, derived from the original league id
		/// stored next to it.
		/// </summary>
		private int _allianceLeagueIdInList;

		private int _allianceLeagueOriginalId;

		private int _questPrototypeId;

		private int _currentLeagueIndex;

		/// <summary>
		/// The top size of the league currently selected in the dropdown, while _userLeagueCount
		/// holds the top size of the alliance's own league.
		/// </summary>
		private int _topLeaguesCount;

		private int _userLeagueCount;

		private bool _ratingsLoaded;

		/// <summary>
		/// Set while the prize request runs, whereas IsLoading covers the ratings request.
		/// </summary>
		private bool _loadingInProgress;

		private BonusScale _leagueBonuses;

		private UserRef<QuestState> _questStateRef;

		private bool _findMyLeagueRequested;

		public TournamentAllianceRatingsContext()
		{
		}

		public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = questStateRef.Get(user);
			// Without a first completion carrying tournament data, or without the quest itself,
			// Set returns before changing any state.
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			// A fresh reference is made from the resolved state rather than keeping the one passed
			// in.
			this._questStateRef = UserRef.Make<QuestState>(user, questState);
			this._questPrototypeId = questState.PrototypeId;
			this._allianceLeagueOriginalId = tournament.AllianceLeague;
			this._allianceLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(this._allianceLeagueOriginalId);
			this._leagueRatingIds = AppModel.Ratings.GetTournamentsAllianceRatingIds(questState.PrototypeId);
			this._leagueRatingType = this.GetSelectedRatingType();
			this._userLeagueCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses, tournament.AllianceLeague);
			this.LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, this._allianceLeagueIdInList, true);
			this.LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(this._allianceLeagueOriginalId));
			base.MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// Puts the dropdown back on the alliance's own league. Before Set has run, that index is
		/// zero.
		/// </summary>
		protected override void Initialize(UserReadContext user)
		{
			this.LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, this._allianceLeagueIdInList, true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (this._questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = this._questStateRef.Get(user);
			base.Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, questState);
		}

		protected override void OnEnabled()
		{
			this.LeagueDropDown.OnItemSelected += new Action(this.MarkAsDirty);
			this._leagueBonuses = null;
			this._topLeaguesCount = 0;
			// With -1 stored, any non-negative dropdown index counts as a new selection, so the
			// first Refresh after enabling reloads ratings and prizes.
			this._currentLeagueIndex = -1;
			this.SearchText.Set(string.Empty);
		}

		protected override void OnDisabled()
		{
			this.LeagueDropDown.OnItemSelected -= new Action(this.MarkAsDirty);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (this._questStateRef.IsNull)
			{
				return;
			}
			QuestState questState = this._questStateRef.Get(user);
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			// Selection changes are ignored while a ratings request runs and are picked up once it
			// ends.
			if (this.LeagueDropDown.Index != this._currentLeagueIndex && !this.IsLoading)
			{
				this._currentLeagueIndex = this.LeagueDropDown.Index;
				this._ratingsLoaded = false;
			}
			if (!this._ratingsLoaded && !this.IsLoading)
			{
				this.UpdateRatingsTop(quest);
				// Prizes are only requested when no prize request is pending. The check runs right
				// after the ratings request is issued.
				if (!this._loadingInProgress)
				{
					this.UpdateLeaguePrizes(questState.PrototypeId);
				}
			}
			// Rendering waits until ratings are loaded and no prize request is pending.
			if (this._loadingInProgress || !this._ratingsLoaded)
			{
				return;
			}
			// A pending find-my-league request moves the dropdown to the alliance's league only
			// when the helper confirms the tournament's league falls within the selected league's
			// top count.
			if (this._findMyLeagueRequested && TournamentHelper.CheckLeagueInRatingTop(tournament, this._topLeaguesCount))
			{
				this.LeagueDropDown.SetIndex(this._allianceLeagueIdInList);
			}
			this.LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(this._allianceLeagueOriginalId));
			this.PlaceInRating.Set(TournamentHelper.GetLeaguePlaceInRatingString(tournament));
			RatingTop selectedLeagueRating = this.GetSelectedLeagueRating();
			if (selectedLeagueRating == null || this._leagueRatingType == null)
			{
				return;
			}
			bool isSearching = !string.IsNullOrEmpty(this.SearchText.Value);
			RatingItemContext[] ratingItems = TournamentHelper.GetTournamentAllianceRatingList(user, selectedLeagueRating, this._leagueBonuses, this.SearchText.Value).ToArray<RatingItemContext>();
			this.ShowMyAllianceButton.Set(user.Alliance.HasAlliance);
			// After a find-my-league request the selection goes to the alliance's rating position,
			// otherwise to the first row. The flag is consumed on this pass.
			this.SelectedIndex.Set((!this._findMyLeagueRequested) ? 0 : tournament.AllianceRatingPosition);
			this._findMyLeagueRequested = false;
			// A search that matches nothing shows a message and clears the text, leaving the
			// previous list in place.
			if (isSearching && ratingItems.Length == 0)
			{
				AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"), DialogResult.Ok, true, null, null, null);
				this.SearchText.Set(string.Empty);
			}
			else
			{
				this.RatingList.Set(ratingItems);
			}
		}

		private void UpdateLeaguePrizes(int questPrototypeId)
		{
			new GetTournamentRatingBonusesCmd(questPrototypeId).IfStarting(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				this._loadingInProgress = true;
			}).IfFinished(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				this._loadingInProgress = false;
			}).IfOk(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
			{
				// The prize scale is fetched for the league number one above the dropdown index,
				// so index 0 asks for league 1.
				this._leagueBonuses = AppModel.Ratings.GetTournamentAlliancePrize(questPrototypeId, this._currentLeagueIndex + 1);
				// Also cleared here, so the flag is already false before MarkAsDirty is called.
				this._loadingInProgress = false;
				this.MarkAsDirty();
			})
				.Execute();
		}

		private void UpdateRatingsTop(Quest quest)
		{
			// Converts the dropdown index into the league id that the bonus lookup and the rating
			// request expect.
			int leagueIndex = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(this.LeagueDropDown.Index);
			this._topLeaguesCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses, leagueIndex);
			new GetAlliancesTournamentRatingCmd(leagueIndex, this._topLeaguesCount, this._questPrototypeId).IfStarting(delegate(global::Assets.Model.Base.Network.GameServer.IGameCmd cmd)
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

		private RatingTop GetSelectedLeagueRating()
		{
			this._leagueRatingType = this.GetSelectedRatingType();
			if (this._leagueRatingType == null)
			{
				return null;
			}
			return AppModel.Ratings[RatingPeriod.AllTime, this._leagueRatingType.Value];
		}

		private RatingType? GetSelectedRatingType()
		{
			int index = this.LeagueDropDown.Index;
			// An out-of-range index or missing ids yields null. With three ids, index 3 gives null
			// and index 2 gives the last id.
			if (index < 0 || this._leagueRatingIds == null || index >= this._leagueRatingIds.Length)
			{
				return null;
			}
			return new RatingType?(this._leagueRatingIds[index]);
		}

		public void ShowMyAllianceRating()
		{
			QuestCompletionTournament tournament;
			using (UserReadContext userReadContext = AppModel.ReadUser())
			{
				QuestState questState = this._questStateRef.Get(userReadContext);
				// The quest state is read inside a short user read scope, and only the tournament
				// data is kept after the scope closes.
				if (questState == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
				{
					return;
				}
				tournament = questState.Completions[0].Tournament;
			}
			// Acts only when the helper confirms the alliance's league falls within its own
			// league's top size.
			if (!TournamentHelper.CheckLeagueInRatingTop(tournament, this._userLeagueCount))
			{
				return;
			}
			this._findMyLeagueRequested = true;
			this.MarkAsDirty();
		}

		public void OnAllianceSearch()
		{
			// Submitting the last searched text again does nothing.
			if (this.SearchText.Value == this._searchString)
			{
				return;
			}
			if (string.IsNullOrEmpty(this.SearchText.Value))
			{
				// Clearing the text only matters after a search. It then empties the list and
				// resets the search state, so a later Refresh fills the list again without a
				// filter.
				if (!this._searchInProgress)
				{
					return;
				}
				this.RatingList.Set(null);
				this.ResetSearchFlags();
				this.MarkAsDirty();
			}
			else
			{
				// The filter itself is read from SearchText during Refresh. This branch only
				// records the search and requests a refresh.
				this.ResetSearchFlags();
				this._searchString = this.SearchText.Value;
				this._searchInProgress = true;
				this.MarkAsDirty();
			}
		}

		private void ResetSearchFlags()
		{
			this.SelectedIndex.Set(0);
			this._searchInProgress = false;
			this._searchString = string.Empty;
		}
	}
}
