/*
 * Drives the personal ratings tab: it fills the rating-type and period drop-downs and pages the
 * top list from the server into RatingItems, 50 entries at a time. A page load starts either
 * directly or through a change of LastScrollPosition. Changing the type or period clears the list
 * and the paging state, so the next load restarts at place 1. LoadRatings and ResetFlags share the
 * paging fields (_lastIdValue, _moveStep, _place, _oldCollectionCount). _pendingCmd blocks a
 * second request while one is awaiting its reply, unless ResetFlags clears it first.
 */
using System;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class PersonalRatingContext : SimpleContext
    {
        /// <summary>
        /// Page size sent with each request. It is also the scroll position below which LoadRatings
        /// does nothing, except at position 0.
        /// </summary>
        private const int RatingsCount = 50;

        public readonly DropDownContext RatingTypeDropDownItems = new DropDownContext();
        public readonly RatingsDropDownContext RatingPeriodDropDownItems = new RatingsDropDownContext();
        public readonly Collection<RatingItemContext> RatingItems = new Collection<RatingItemContext>();

        public readonly IntProperty LastScrollPosition = new IntProperty();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly BoolProperty NoRatingsMessage = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty();

        /// <summary>
        /// 0 for the first page after a reset and 1 once any page has succeeded; it is sent in the
        /// request together with _lastIdValue.
        /// </summary>
        int _moveStep;
        /// <summary>
        /// EntityId of the last item received, sent with the next page request; it is 0 after a
        /// reset.
        /// </summary>
        long _lastIdValue;
        RatingPeriod _period = RatingPeriod.ThisWeek;
        RatingType _ratingType = RatingType.UserAttacker;
        /// <summary>
        /// 1-based place given to the next received item; it advances once per item across pages.
        /// </summary>
        int _place = 1;
        /// <summary>
        /// Item count after the previous page, used to restore the selection after appending; 0
        /// means the first page has not been loaded yet.
        /// </summary>
        int _oldCollectionCount;
        /// <summary>
        /// Page request still awaiting its reply; cleared when it finishes or by ResetFlags.
        /// </summary>
        GetRatingTopCmd _pendingCmd;
        
        public PersonalRatingContext()
        {
        }

        public void Set()
        {
            // Localization keys in the same order in which OnRatingTypeClick maps indices 0 to 3
            // onto rating types.
            string[] ratingTypes = new[]
            {
                "controls-ratings-attackRatingDropDownItem",
                "controls-ratings-defenseRatingDropDownItem",
                "controls-ratings-robberyRatingDropDownItem",
                "controls-ratings-raidsRatingDropDownItem",
            };

            RatingTypeDropDownItems.Set(ratingTypes, 0);
            RatingPeriodDropDownItems.Set(_period);
        }

        #region OVERRIDES: Set --> Enable --> OnEnabled --> Disable --> OnDisabled

        protected override void OnEnabled()
        {
            RatingTypeDropDownItems.OnItemSelected += OnRatingTypeClick;
            RatingPeriodDropDownItems.OnItemSelected += OnRatingPeriodClick;
            // Scroll changes trigger page loads only while the context is enabled.
            LastScrollPosition.OnChange += LoadRatings;

            // The rating type is reset to attacker on every enable.
            _ratingType = RatingType.UserAttacker;
        }

        protected override void OnDisabled()
        {
            RatingTypeDropDownItems.OnItemSelected -= OnRatingTypeClick;
            RatingPeriodDropDownItems.OnItemSelected -= OnRatingPeriodClick;
            // Unsubscribing before resetting the scroll position keeps the reset from starting a
            // load.
            LastScrollPosition.OnChange -= LoadRatings;
            LastScrollPosition.Set(0);
            ResetFlags();
            RatingItems.Set(null);
        }

        #endregion
        #region EVENTS: Actions

        public void OnRatingTypeClick()
        {
            // Indices follow the order of the keys in Set; any other index keeps the previous
            // type.
            switch (RatingTypeDropDownItems.Index)
            {
                case 0: _ratingType = RatingType.UserAttacker; break;
                case 1: _ratingType = RatingType.UserDefender; break;
                case 2: _ratingType = RatingType.UserRobber; break;
                case 3: _ratingType = RatingType.UserRaids; break;
            }

            RatingItems.Set(null);
            ResetFlags();

            // Resetting a non-zero position reaches LoadRatings through the OnChange subscription;
            // when the position is already 0, the load is started directly instead.
            if (LastScrollPosition.Value != 0)
            {
                LastScrollPosition.Set(0);
            }
            else
            {
                LoadRatings();
            }
        }

        public void OnRatingPeriodClick()
        {
            _period = RatingPeriodDropDownItems.SelectedPeriod;
            RatingItems.Set(null);
            ResetFlags();

            // Same reload path as in OnRatingTypeClick: a reset of a non-zero scroll position
            // triggers the load, otherwise LoadRatings is called directly.
            if (LastScrollPosition.Value != 0)
            {
                LastScrollPosition.Set(0);
            }
            else
            {
                LoadRatings();
            }
        }

        public void ShowMyRating()
        {
            AppViewModel.Forms.Open(FormType.OwnRatingForm, new OwnRatingContext.State { UserId = AppModel.UserId, Period = _period });
        }

        public void ShowTop()
        {
            // Passing through 0 makes SelectedIndex change value and end at 1, even when it
            // already held 1.
            SelectedIndex.Set(0);
            SelectedIndex.Set(1);
        }

        #endregion
        #region SERVER: LoadRatings

        public void LoadRatings()
        {
            // Loads only at position 0 or at 50 and above; for example, 30 returns here, while 0
            // or 75 goes on.
            if (LastScrollPosition.Value < RatingsCount && LastScrollPosition.Value != 0)
                return;

            if (_pendingCmd != null)
                return;

            var cmd = new GetRatingTopCmd(_ratingType, _period, _lastIdValue, default(long), _moveStep, RatingsCount);
            _pendingCmd = cmd;
            cmd.IfStarting(s => ShowOverlay.Set(true))
               .IfOk(okCmd => {
                   var gcmd = (GetRatingTopCmd)okCmd;
                   var result = gcmd.Response.Dto;

                   if (result.TopItems != null)
                   using (var user = AppModel.ReadUser())
                   {
                       // The Select lambda runs as the items are enumerated, so _place advances by
                       // one per item and _lastIdValue ends at the last item's id. For example, a
                       // second page of 50 that starts at _place 51 gives places 51 to 100.
                       RatingItems.AddRange(result.TopItems.Select(i =>
                       {
                           _lastIdValue = i.EntityId;

                           var item = new RatingItemContext();
                           item.Set(user, i, _place, true, null);
                           item.SetRatingIcon((int)_ratingType);

                           // Prizes are shown for any period other than AllTime, and only for
                           // entries with positive points.
                           if (_period != RatingPeriod.AllTime && i.Points > 0)
                           {
                               item.SetPrize(_place);
                           }

                           _place++;

                           return item;
                       }));
                   }

                   _moveStep = 1;
                   NoRatingsMessage.Set(RatingItems.Count == 0);

                   // After a later page, the selection moves near the previous end: with 50 items
                   // before and 100 now, SelectedIndex becomes 48. If the page added nothing, the
                   // selection is left alone.
                   if (_oldCollectionCount > 0)
                    {
                       int internalScrollingSum = _oldCollectionCount - 2;

                       if (RatingItems.Count != _oldCollectionCount)
                           SelectedIndex.Set(internalScrollingSum);
                    }

                   _oldCollectionCount = RatingItems.Count;
               }).IfFinished(e => { if (_pendingCmd == cmd) _pendingCmd = null; ShowOverlay.Set(false); })
               .Execute();
        }

        /// <summary>
        /// Returns paging to the first page. Clearing _pendingCmd lets the next LoadRatings start
        /// at once, even if an earlier reply is still due.
        /// </summary>
        void ResetFlags()
        {
            _oldCollectionCount = 0;
            SelectedIndex.Set(0);

            _place = 1;
            _lastIdValue = 0;
            _moveStep = 0;
            _pendingCmd = null;
        }

        #endregion
    }
}
