/*
 * Drives a paged alliance rating list in which three modes share the RatingItems collection. The
 * normal influence top loads 50 rows at a time as LastScrollPosition changes. A name search is
 * paged by offset. A one-shot slice around the user's own alliance stops paging. Pending alliance
 * invitations can be placed at the top with their own header. The private flags decide which mode
 * the next scroll load continues, and ResetCommonFlags and ResetSearchFlags return them to the
 * start of the normal list before any mode replaces the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Popups;
using AppViewModel = Assets.ViewModel.Base.AppViewModel;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class AlliancesDataContext : SimpleContext
    {
        /// <summary>
        /// Page size for every server request. LoadRatingsImpl also treats a received total that is
        /// not a multiple of it as a sign that the last page has arrived.
        /// </summary>
        private const int RatingsCount = 50;

        public readonly Collection<RatingItemContext> RatingItems = new Collection<RatingItemContext>();
        public readonly IntProperty LastScrollPosition = new IntProperty();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly BoolProperty NoRatingsMessage = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty();

        /// <summary>
        /// True when invitation rows were loaded, so the first non-invitation row also gets a
        /// section header.
        /// </summary>
        private bool _showItemsHeader;
        private bool _searchInProgress;
        private bool _ownAllianceShown;
        private bool _isFirstSearch = true;

        /// <summary>
        /// The 1-based place given to the next non-invitation row that the normal list adds.
        /// </summary>
        private int _place = 1;
        /// <summary>
        /// Offset into the search results; it grows by RatingsCount for each search page received.
        /// </summary>
        private int _moveFrom;
        /// <summary>
        /// Passed to GetRatingTopCmd together with the last shown alliance id: 0 for the first page
        /// after a reset and 1 for every later page.
        /// </summary>
        private int _moveStep;

        /// <summary>
        /// Raw item count from the server across pages, counted before filtering, so the
        /// end-of-list check matches the server's page sizes.
        /// </summary>
        private int _receivedCount;

        private string _searchString = string.Empty;

        public event Action OnJoinInited;

        protected override void OnEnabled()
        {
            // Scrolling is the paging trigger: each change of LastScrollPosition requests the next
            // page.
            LastScrollPosition.OnChange += LoadRatingsImpl;
        }

        protected override void OnDisabled()
        {
            // Unsubscribed before the scroll reset below, so setting the position to 0 does not
            // start a load while disabled.
            LastScrollPosition.OnChange -= LoadRatingsImpl;

            // Search results and the own-alliance slice are dropped on close, so the next open
            // starts from the normal list; the normal list itself is kept.
            if (_ownAllianceShown || _searchInProgress)
            {
                ResetFlags();
                RatingItems.Set(null);
            }

            LastScrollPosition.Set(0);
        }

        /// <summary>
        /// Full reload that clears the search text, flags and rows. With withInvites, the
        /// invitation rows are added before the rating request is issued, so they sit above the
        /// rating rows.
        /// </summary>
        public void LoadRatings(bool withInvites = false)
        {
            SearchText.Set(string.Empty);
            ResetFlags();
            RatingItems.Set(null);

            if (withInvites)
                LoadInvites();

            LoadRatingsImpl();
        }

        private void LoadRatingsImpl()
        {
            // Stops paging on a later scroll once the server has returned a short page, e.g. 50 +
            // 23 = 73 items and 73 % 50 != 0. It also stops while the own-alliance slice is shown.
            // At scroll 0, or with nothing received yet, the request goes ahead.
            if (((LastScrollPosition.Value > 0) && (_receivedCount != 0) && (_receivedCount % RatingsCount != 0))
                || _ownAllianceShown) return;

            // While a search is active, scrolling pages the search results instead of the normal
            // top.
            if (!string.IsNullOrEmpty(SearchText.Value) && _searchInProgress)
            {
                ContinueSearchingAlliances();
                return;
            }

            // The next page is keyed by the last row's alliance id, or 0 for an empty list.
            var lastId = ((RatingItems.Count <= 0) ? 0 : RatingItems[RatingItems.Count - 1].AllianceId);

            new GetRatingTopCmd(RatingType.AllianceInfluence, RatingPeriod.AllTime, lastId, 0, _moveStep, RatingsCount)
                .IfOk(cmd =>
                {
                    var newCmd = (GetRatingTopCmd)cmd;
                    var ratingItems = newCmd.Response.Dto.TopItems;
                    var beforeCount = RatingItems.Count;

                    if (ratingItems != null)
                    {
                        var ratingTopPureTerritory = newCmd.Response.Dto.AdditionalItems;
                        _receivedCount += ratingItems.Count;

                        // Only rows with non-negative points whose entity id is in
                        // AppModel.AllianceNotes are added. The Select index counts filtered rows,
                        // so places stay consecutive: with _place 51 the rows get 51, 52 and so
                        // on.
                        RatingItems.AddRange(ratingItems.Where(x => x.Points >= 0 && AppModel.AllianceNotes.Contains(x.EntityId))
                            .Select((i, index) =>
                            {
                                long? value = null;
                                // The territory value is null when the response has no additional
                                // items, and 0 when it has them but none for this alliance.
                                if (ratingTopPureTerritory != null)
                                {
                                    var ratingItem = ratingTopPureTerritory.FirstOrDefault(r => r.EntityId == i.EntityId);
                                    value = ratingItem != null ? ratingItem.Points : 0;
                                }

                                var context = new RatingItemContext();
                                using (var user = AppModel.ReadUser())
                                {
                                    context.Set(user, i, _place + index, false, value);
                                }
                                // Starting a join from any row notifies listeners and locks the
                                // join button on all rows.
                                context.AllianceNote.OnJoinCmdInited += () =>
                                {
                                    if (OnJoinInited != null)
                                        OnJoinInited();

                                    DisableListItemButtons();
                                };
                                return context;
                            }));

                        // Next page numbers continue from the shown row count, not counting
                        // invitation rows.
                        _place = RatingItems.Count(a => !a.IsInvitation.Value) + 1;

                        if (_showItemsHeader)
                        {
                            if (RatingItems.Count(a => !a.IsInvitation.Value) != 0)
                            {
                                RatingItems.First(a => !a.IsInvitation.Value).SetHeader(Localizer.Instance.Localize("controls-embassy-alliancesListTab"));
                            }
                        }

                        // Rows added while a join is already running are locked too, because the
                        // earlier lock only covered the rows that existed then.
                        if (AlliancesTabContext.JoinAllianceInProgress)
                            DisableListItemButtons();
                    }

                    // After the first response, later requests use step 1 from the last id.
                    _moveStep = 1;
                    NoRatingsMessage.Set(RatingItems.Count == 0);

                    // After a page is appended, the selection moves two rows above the old end;
                    // e.g. with 50 rows before, the index becomes 48.
                    if (beforeCount != 0 && RatingItems.Count != beforeCount)
                        SelectedIndex.Set(beforeCount - 2);
                })
                .IfStarting(cmd => ShowOverlay.Set(true))
                .IfFinished(cmd => ShowOverlay.Set(false))
                .IfError(cmd => ShowOverlay.Set(false))
                .Execute();
        }

        public void ShowMyAllianceRating()
        {
            long? allianceId;
            using (var user = AppModel.ReadUser())
            {
                allianceId = user.Alliance.UserAllianceId;
            }

            // Does nothing for a user without an alliance, or when the slice is already shown.
            if ((!allianceId.HasValue) || _ownAllianceShown) return;

            RatingItems.Set(null);
            ResetFlags();

            // Set after ResetFlags, which clears it; while it is true, LoadRatingsImpl does no
            // paging.
            _ownAllianceShown = true;

            new FindAllianceRatingCmd(allianceId.Value, RatingsCount)
                .IfOk(cmd =>
                {
                    var newCmd = (FindAllianceRatingCmd)cmd;
                    // Tops is keyed by rating type. The influence top gives the rows, and the pure
                    // territory top, when present, gives the extra value for each alliance.
                    newCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AlliancePureTerritory, out var ratingTopPureTerritory);
                    newCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceInfluence, out var rating);
                    if (rating != null)
                    {
                        // StartPosition is shifted by one, so a slice starting at 120 shows places
                        // 121, 122 and so on.
                        var place = rating.StartPosition + 1;
                        RatingItems.Set(rating.Items, ratingItem =>
                            {
                                long? value = null;
                                if (ratingTopPureTerritory != null)
                                {
                                    var territoryItem = ratingTopPureTerritory.Items.FirstOrDefault(r => r.EntityId == ratingItem.EntityId);
                                    value = territoryItem != null ? territoryItem.Points : 0;
                                }

                                var context = new RatingItemContext();
                                using (var user = AppModel.ReadUser())
                                {
                                    // Rows get consecutive places starting at the slice start plus one.
                                    context.Set(user, ratingItem, place++, false, value);
                                }
                                context.AllianceNote.OnJoinCmdInited += () =>
                                {
                                    if (OnJoinInited != null)
                                        OnJoinInited();

                                    DisableListItemButtons();
                                };
                                return context;
                            });
                    }
                })
                .IfStarting(cmd => ShowOverlay.Set(true))
                .IfFinished(cmd => ShowOverlay.Set(false))
                .Execute();
        }

        private void ContinueSearchingAlliances()
        {
            ExecuteSearchForAlliances();
        }

        private void LoadInvites()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Invitation rows are numbered by their own index. Removing one declines it on the
                // server and rebuilds the whole list.
                RatingItems.AddRange(
                    user.Alliance.UserAllianceInvitations
                    .Select((UserAllianceInvitation invitation, int index) =>
                    {
                        RatingItemContext context = new RatingItemContext();
                        context.SetIvitation(user, invitation, index, false);
                        context.OnRemoveInvitationClick += RemoveInvitation;
                        return context;
                    }));
            }

            // LoadRatings cleared the list just before, so any row present now is an invitation.
            _showItemsHeader = !(RatingItems.Count == 0);

            if (_showItemsHeader)
            {
                RatingItems.First().SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
            }
        }

        private void RemoveInvitation(int id, UserAllianceInvitation invitation)
        {
            new DeclineAllianceInvitationCmd(invitation)
                .IfOk(cmd =>
                {
                    // Rebuilds everything, invitations included, so the declined invitation is
                    // gone and places are recomputed.
                    LoadRatings(true);
                })
                .Execute();
        }

        private void ExecuteSearchForAlliances()
        {
            // Requests the next RatingsCount matches for the stored search string, starting at
            // offset _moveFrom.
            new FindAlliancesRatingCmd(_searchString, _moveFrom, RatingsCount)
                .IfOk(cmd =>
                {
                    var newCmd = (FindAlliancesRatingCmd) cmd;
                    newCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AlliancePureTerritory, out var ratingTopPureTerritory);
                    newCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceInfluence, out var top);

                    // An empty first page shows a message and drops the search state, leaving the
                    // current list as it is. An empty later page adds nothing.
                    if (top == null || top.Items.Count == 0)
                    {
                        if (_isFirstSearch)
                        {
                            AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"),
                                DialogResult.Ok, true);
                            ResetSearchFlags();
                        }
                        return;
                    }

                    // The first non-empty page replaces whatever was shown, including invitations
                    // and the normal top.
                    if (_isFirstSearch)
                    {
                        ResetCommonFlags();
                        RatingItems.Set(null);
                    }

                    var rating = top.Items;

                    _isFirstSearch = false;
                    // Shares _receivedCount with the normal list, so the short-page check in
                    // LoadRatingsImpl also ends search paging.
                    _receivedCount += rating.Count;
                    _searchInProgress = true;
                    var beforeCount = RatingItems.Count;
                    RatingItems.AddRange(
                        rating.Select((i, index) =>
                        {
                            long? value = null;
                            if (ratingTopPureTerritory != null)
                            {
                                var ratingItem = ratingTopPureTerritory.Items.Find(r => r.EntityId == i.EntityId);
                                value = ratingItem != null ? ratingItem.Points : 0;
                            }

                            var context = new RatingItemContext();
                            using (var user = AppModel.ReadUser())
                            {
                                // Places come from the server's ItemPositions at the same index
                                // plus one, so non-consecutive ranks are kept as they are.
                                context.Set(user, i, top.ItemPositions[index] + 1, false, value);
                            }
                            return context;
                        }));

                    _moveFrom += RatingsCount;

                    if (beforeCount != 0 && RatingItems.Count != beforeCount)
                        SelectedIndex.Set(beforeCount - 2);

                })
                .IfStarting(cmd => ShowOverlay.Set(true))
                .IfFinished(cmd => ShowOverlay.Set(false))
                .Execute();
        }

        private void FindAlliance()
        {
            // Clearing the text leaves search mode only if a search is active, then reloads the
            // normal list. A nonzero scroll position is reset through the LastScrollPosition
            // handler; otherwise the load is called directly.
            if (string.IsNullOrEmpty(SearchText.Value))
            {
                if (!_searchInProgress) return;

                RatingItems.Set(null);
                ResetFlags();

                if (LastScrollPosition.Value != 0)
                    LastScrollPosition.Set(0);
                else
                    LoadRatingsImpl();

                return;
            }

            // Submitting the same text again does nothing. After an empty first result
            // _searchString is cleared, so the same text can be retried.
            if (SearchText.Value == _searchString) return;

            // New text restarts at offset 0 with _isFirstSearch true, so its first page replaces
            // the list.
            ResetSearchFlags();

            _searchString = SearchText.Value;

            _searchInProgress = true;

            ExecuteSearchForAlliances();
        }

        public void OnAllianceSearch() { FindAlliance(); }

        private void DisableListItemButtons()
        {
            // Locks the join-academy action on every current row; rows added later are locked by
            // the check in LoadRatingsImpl.
            foreach (var ratingItemContext in RatingItems)
                ratingItemContext.LockActionButton(AllianceNoteContext.ButtonType.JoinAcademy);
        }

        private void ResetFlags()
        {
            ResetCommonFlags();
            ResetSearchFlags();
        }

        /// <summary>
        /// Resets the paging state of the normal list, including the counters that search also
        /// uses.
        /// </summary>
        private void ResetCommonFlags()
        {
            _ownAllianceShown = false;
            _receivedCount = 0;
            SelectedIndex.Set(0);
            _place = 1;
            _moveStep = 0;
        }

        /// <summary>
        /// Resets the search state; with _searchString cleared, the next FindAlliance with any text
        /// starts a new search.
        /// </summary>
        private void ResetSearchFlags()
        {
            _searchInProgress = false;
            _isFirstSearch = true;
            _searchString = string.Empty;
            _moveFrom = 0;
        }
    }
}
