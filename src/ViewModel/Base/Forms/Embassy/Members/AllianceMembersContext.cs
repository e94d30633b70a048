/*
 * Drives the alliance member list form for either the user's own alliance or a foreign one chosen
 * by CurrentState.AllianceId. Refresh first settles whether the shown alliance is the user's own,
 * because the sort options, permissions and subscriptions all depend on that. Own members come
 * from local membership data; foreign members are fetched with AllianceVisitCmd. Both paths go
 * through SetMembers, which calls SearchMembers to filter by name and sort by the drop-down choice
 * mapped through _dropDownData. While the alliance is being deleted, normalization ticks update a
 * countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Popups;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceMembersContext : FormContext<AllianceMembersContext.State>
    {
		public readonly ContextList<AllianceMembersListItemContext> Members = new ContextList<AllianceMembersListItemContext>();
		public readonly DropDownContext DropDownMenuSort = new DropDownContext();

		public readonly BoolProperty ResetVloc = new BoolProperty();
		public readonly StringProperty FilterString = new StringProperty();

		public readonly StringProperty Countdown = new StringProperty();

		public readonly BoolProperty IsYourAlliance = new BoolProperty();

		public readonly BoolProperty ShowCountdown = new BoolProperty();

		public readonly BoolProperty HasPermissions = new BoolProperty();

	    public readonly BoolProperty ButtonWriteToAll = new BoolProperty();
	    public readonly BoolProperty ButtonShowMe = new BoolProperty();

	    public readonly BoolProperty NoMembers = new BoolProperty();
	    public readonly BoolProperty HasEnoughMembers = new BoolProperty();

	    public readonly StringProperty ButtonWriteToAllText = new StringProperty();
	    public readonly StringProperty ButtonShowMeText = new StringProperty();

        /// <summary>
        /// Only this many members at the top of the sorted list are checked when deciding
        /// HasEnoughMembers.
        /// </summary>
        private const int MembersCountForWizard = 4;

        public class State
        {
            public long? AllianceId;
        }

        private enum SortingType
        {
            Rank,
            Name,
            Level,
            Length,
            LastAccess
        }

        /// <summary>
        /// The number of alliance-wide messages left for today. It is computed for leaders and
        /// deputies in RefreshOwnAlliance and checked by OnWriteToAll.
        /// </summary>
        private int _globalMessagesAmount;
        /// <summary>
        /// True while the full list is shown, so the next Show Me click narrows the list to the
        /// current user.
        /// </summary>
        private bool _showMeFlag = true;
        /// <summary>
        /// The drop-down index used by the last SearchMembers call; Refresh compares it with the
        /// current index to detect a new sort choice.
        /// </summary>
        private int _dropDownIndex;
        /// <summary>
        /// Maps each drop-down position to a SortingType value, because optional entries shift
        /// positions. For example, without a map position but in your own alliance, position 3
        /// holds LastAccess (4).
        /// </summary>
        private List<int> _dropDownData = new List<int>();
        /// <summary>
        /// Set by OnSearchClick and cleared by the next Refresh after it toggles ResetVloc.
        /// </summary>
        private bool _serchingUserByName = false;

        protected override void Initialize(UserReadContext user)
        {
	        TitleText.SetLocalizedValue("forms-allianceMembers-headerTitle");

	        // IsYourAlliance is computed first because both HasPermissions and the drop-down
	        // options depend on it.
	        UpdateIsYourAlliance(user);
	        HasPermissions.Set(IsYourAlliance);
	        UpdateDropDown(user);

            ButtonShowMeText.Set(Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));
        }

        protected override void OnEnabled()
        {
            // Picking a sort entry only marks the form dirty; the new order is applied in the next
            // Refresh through SearchMembers.
            DropDownMenuSort.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDownMenuSort.OnItemSelected -= MarkAsDirty;
            // The name filter is cleared so the form is unfiltered the next time it is enabled.
            FilterString.Set(string.Empty);
        }

        protected override void Subscribe(UserReadContext user)
        {
			// Only the user's own alliance has local membership events to follow, so foreign
			// alliances skip these subscriptions.
			if (IsYourAlliance)
            {
                Subscriber.Enable(user.Alliance.Membership.MembersChanged);
                Subscriber.Enable(user.Alliance.OnChanged);
            }

            // Normalization ticks drive RefreshOnNormalized, which updates the deletion countdown.
            if (ShowCountdown)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

		protected override void Refresh(UserReadContext user)
		{
		    // When setting IsYourAlliance returns true, the drop-down options and subscriptions
		    // are rebuilt and the refresh is rescheduled rather than continuing with the old
		    // settings.
		    if (UpdateIsYourAlliance(user))
		    {
                UpdateDropDown(user);
                MarkAsDirtyAndResubscribe();
		        return;
		    }

            HasPermissions.Set(IsYourAlliance);

            // && binds tighter than ||, so the form closes if the user's own alliance is no longer
            // there, or if no alliance id was given at all.
            if (!user.Alliance.HasAlliance && IsYourAlliance || CurrentState.AllianceId == null)
            {
                AppViewModel.Forms.OpenPrevious();
                return;
            }

		    // A changed sort choice or a new name search toggles ResetVloc; the search flag is
		    // cleared so this happens once per search.
		    if (_dropDownIndex != DropDownMenuSort.Index || _serchingUserByName)
		    {
		        _serchingUserByName = false;
                ResetVloc.Set(!ResetVloc);
		    }

            // Local membership data is used only for the user's current alliance; any other id is
            // loaded through AllianceVisitCmd.
            if (!user.Alliance.HasAlliance || user.Alliance.Id != CurrentState.AllianceId)
            {
                RefreshForeignAlliance();
            }
            else
            {
                RefreshOwnAlliance(user);
            }
        }

        private void SetMembers(UserReadContext user, IEnumerable<AllianceMember> members)
        {
            Members.Set(user, SearchMembers(user, members));

            // HasEnoughMembers becomes true if any of the first four sorted members passes
            // CheckIfCanBeShownByWizard; it is not set back to false here when none does.
            int i = 0;
            foreach (var member in Members)
            {
                if (i < MembersCountForWizard && member.CheckIfCanBeShownByWizard())
                {
                    HasEnoughMembers.Set(true);
                }
                i++;
                // Each row's OnChange joins the subscriptions, like the membership events in
                // Subscribe.
                Subscriber.Enable(member.OnChange);
            }

            NoMembers.Set(Members == null || Members.Count == 0);
        }

        public IEnumerable<AllianceMembersListItemContext.Params> SearchMembers(UserReadContext user, IEnumerable<AllianceMember> members)
        {
            // Without an alliance id no row params can be built, so null is returned.
            if (CurrentState.AllianceId == null)
            {
                return null;
            }

            // An empty filter keeps every member. Otherwise only members whose cached note has a
            // sector name containing the filter, ignoring case, are kept, and members without a
            // note are dropped. For example, filter "ab" keeps "Kabul" and "ABC".
            var response = string.IsNullOrEmpty(FilterString.Value) ?
                                        members
                                                .Select(m=>new AllianceMembersListItemContext.Params {Member = m, AllianceId = CurrentState.AllianceId.Value})
                                                .ToList() :
                                        members
                                            .Select(m=>new AllianceMembersListItemContext.Params { Member = m, AllianceId = CurrentState.AllianceId.Value })
                                            .Where(m => {
                                                                UserNote uNote = AppModel.UserNotes[m.Member.UserId];
                                                                return uNote != null && uNote.SectorName.IndexOf(FilterString.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                                                                })
                                            .ToList();
            // Recorded so Refresh can tell when the user has picked another sort entry.
            _dropDownIndex = DropDownMenuSort.Index;

            if ((_dropDownIndex < 0 && _dropDownIndex >= _dropDownData.Count - 1))
            {
                throw new InvalidOperationException(string.Format("sorting dropdown index {0} doesn't exists", _dropDownIndex));
            }

            // The drop-down position is translated through _dropDownData into a SortingType before
            // choosing the comparer.
            switch ((SortingType) _dropDownData[_dropDownIndex])
            {
               case SortingType.Rank:
                    // Ascending by the rank enum's numeric value.
                    response.Sort((l, r) => ((int)l.Member.RankId) .CompareTo((int)r.Member.RankId));
                    break;

                case SortingType.Name:
                    // Ordinal, case-sensitive comparison of sector names; a pair where either note
                    // is missing counts as equal.
                    response.Sort((l, r) => {
                        UserNote lNote = AppModel.UserNotes[l.Member.UserId];
                        UserNote rNote = AppModel.UserNotes[r.Member.UserId];

                        if (lNote == null || rNote == null)
                        {
                            return 0;
                        }
                        return string.CompareOrdinal(lNote.SectorName, rNote.SectorName);
                    });
                    break;

                case SortingType.Level:
                    response.Sort((l, r) => {
                        UserNote lNote = AppModel.UserNotes[l.Member.UserId];
                        UserNote rNote = AppModel.UserNotes[r.Member.UserId];

                        if (lNote == null || rNote == null)
                        {
                            return 0;
                        }
                        // The arguments are swapped so higher levels come first.
                        return rNote.Level.CompareTo(lNote.Level);
                    });
                    break;
                case SortingType.Length:
                    response.Sort((l, r) => {
                        var lNote = AppModel.UserNotes[l.Member.UserId];
                        var rNote = AppModel.UserNotes[r.Member.UserId];

                        if (lNote == null || rNote == null)
                        {
                            return 0;
                        }

                        // Members with no map position, or with a map state past Active, count as
                        // unplaced. Two unplaced members are equal, an unplaced member sorts after
                        // a placed one, and placed members are ordered by distance from the user's
                        // position, nearest first.
                        if (lNote.MapPos == null || lNote.MapStateId > MapStateId.Active)
                        {
                            if (rNote.MapPos == null || rNote.MapStateId > MapStateId.Active)
                            {
                                return 0;
                            }
                        }

                        if (lNote.MapPos == null || lNote.MapStateId > MapStateId.Active)
                        {
                            return 1;
                        }

                        if (rNote.MapPos == null || rNote.MapStateId > MapStateId.Active)
                        {
                            return -1;
                        }

                        double lDist=UnitWrapperReadOnly.GetDistance(lNote.MapPos, user.MapPos);
                        double rDist = UnitWrapperReadOnly.GetDistance(rNote.MapPos, user.MapPos);
                        return lDist.CompareTo(rDist);
                    });
                    break;

                case SortingType.LastAccess:
                    response.Sort((l, r) =>{
                        // Earlier last-visit values come first; if either value is missing the
                        // pair counts as equal.
                        if (r.Member.LastVisitDate != null && l.Member.LastVisitDate != null)
                        {
                            return l.Member.LastVisitDate.Value.CompareTo(r.Member.LastVisitDate.Value);
                        }
                        return 0;
                    });
                    break;

                default: throw new InvalidOperationException(string.Format("sorting dropdown type {0} doesn't exists", _dropDownIndex));
            }
            return response;
        }

        /// <summary>
        /// Runs on normalization ticks while subscribed. Once the countdown is no longer shown, or
        /// the alliance or its deletion time is gone, it stops the ticks and returns to the
        /// previous form.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (!ShowCountdown || !user.Alliance.HasAlliance || user.Alliance.DeletionTime == null)
            {
                Subscriber.DisableOnNormalized();
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                // For example, a deletion time of 18:00 with a normalized time of 17:30 gives a
                // 30-minute countdown.
                TimeSpan countdown = user.Alliance.DeletionTime.Value - user.Normalization.Time;

                // The text is updated only while some time remains.
                if (countdown.TotalMilliseconds > 0)
                {
                    Countdown.Set(Common.Misc.FormatHelper.GetDateTimeString(countdown, Common.Misc.DateFormatModes.Full, false, false, false, false));
                }
            }
        }

        private void RefreshOwnAlliance(UserReadContext user)
        {
            AllianceMessageData messageData = user.Alliance.Message;

            SetMembers(user, user.Alliance.Membership.Members);

            switch (user.Alliance.CurrentMember.RankId)
            {
                case AllianceMemberRankId.Leader:
                    // Leader and deputy limits are counted separately. With no message data, or
                    // with the last send on an earlier day by normalized time, the full daily
                    // limit applies. Otherwise a limit of 5 with 2 sent today leaves 3. Other
                    // ranks keep the previous value.
                    _globalMessagesAmount = messageData == null || messageData.MessageSentDate.Date != user.Normalization.Time.Date ?
                        StaticData.Current.AllianceData.LeaderMessagesDailyLimit :
                        StaticData.Current.AllianceData.LeaderMessagesDailyLimit - messageData.LeaderDailyMessagesSent;
                    break;

                case AllianceMemberRankId.Deputy:
                    _globalMessagesAmount = messageData == null || messageData.MessageSentDate.Date != user.Normalization.Time.Date ?
                        StaticData.Current.AllianceData.DeputyMessagesDailyLimit :
                        StaticData.Current.AllianceData.DeputyMessagesDailyLimit - messageData.DeputiesDailyMessagesSent;
                    break;
            }

            // Subscribe enables normalization ticks only while ShowCountdown is true, so a change
            // in deletion state requires resubscribing.
            if (ShowCountdown != user.Alliance.DeletionInProgress)
            {
                MarkAsDirtyAndResubscribe();
            }

            ShowCountdown.Set(user.Alliance.DeletionInProgress);

            // A member who is alone in the alliance gets neither button.
            if (!IsYourAlliance || user.Alliance.Membership.Members.Count() == 1)
            {
                ButtonWriteToAll.Set(false);
                ButtonShowMe.Set(false);
            }
            else
            {
                ButtonWriteToAllText.Set(string.Format("{1} ({0})", _globalMessagesAmount, Localizer.Instance.Localize("forms-allianceMembersForm-writeToAlliance")));

                // Leaders and deputies get Write to All; every other member gets Show Me instead.
                bool presed = IsYourAlliance && (user.Alliance.CurrentMember.RankId == AllianceMemberRankId.Leader ||
                                                 user.Alliance.CurrentMember.RankId == AllianceMemberRankId.Deputy);

                ButtonWriteToAll.Set(presed);
                ButtonShowMe.Set(!presed);
            }
        }

        private void RefreshForeignAlliance()
        {
            if (CurrentState.AllianceId == null)
            {
                return;
            }
            // The command completes later. Members are set in its success callback with a fresh
            // read context, and are skipped if the app is no longer active.
            new AllianceVisitCmd(CurrentState.AllianceId.Value).IfOk(cmd =>
                {
                    if (!AppModel.IsActive)
                    {
                        return;
                    }
                    using (UserReadContext user = AppModel.ReadUser())
                    {
                        SetMembers(user, cmd.Dto.GameData.MembershipData.Members);
                    }
                }).Execute();

            // These are set right away, before the command's result arrives; foreign alliances
            // never show the countdown or either button.
            ShowCountdown.Set(false);
            ButtonWriteToAll.Set(false);
            ButtonShowMe.Set(false);
        }

        private bool UpdateIsYourAlliance(UserReadContext user)
        {
            // True only when an id was given and it equals the user's current alliance id; the
            // result of Set is returned to the caller.
            return IsYourAlliance.Set(CurrentState.AllianceId != null && user.Alliance.HasAlliance && CurrentState.AllianceId.Value == user.Alliance.Id);
        }

        private void UpdateDropDown(UserReadContext user)
        {
            // Rank, Name and Level are always offered, and their positions 0 to 2 equal their enum
            // values. Length is added only when the user has a map position, and LastAccess only
            // for the user's own alliance.
            var localizeValues = new List<string>{"forms-allianceMembers-sort-byRank", "forms-allianceMembers-sort-byName", "forms-allianceMembers-sort-byLevel"};
            _dropDownData = new List<int>{0, 1, 2};

            if (user.MapPos != null)
            {
                localizeValues.Add("forms-allianceMembers-sort-byLength");
                _dropDownData.Add((int) SortingType.Length);
            }

            if (IsYourAlliance)
            {
                localizeValues.Add("forms-allianceMembers-sort-byLastAccess");
                _dropDownData.Add((int) SortingType.LastAccess);
            }

            DropDownMenuSort.Set(localizeValues, 0, true);
        }

        public void OnSearchClick()
        {
            // The flag makes the next Refresh toggle ResetVloc.
            _serchingUserByName = true;
            MarkAsDirty();
        }

        protected void OnWriteToAll()
        {
            // With no messages left, a message box explains this instead of opening the recipients
            // popup.
            if (_globalMessagesAmount != 0)
            {
                AppViewModel.Popups.Open(PopupType.AllianceMessageRecipientsPopup, new AllianceMessageRecipientsContext.State { MessagesAmount = _globalMessagesAmount });
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"), DialogResult.Ok, true);
            }

        }

        protected void OnShowMe()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                // The first click shows only the current user's row; the next click restores the
                // full filtered and sorted list through SetMembers. Afterwards the button text
                // names the opposite action.
                if (_showMeFlag)
                {
			        var data = new AllianceMembersListItemContext.Params {
				        Member = user.Alliance.Membership.GetMember(user.Id),
				        AllianceId = user.Alliance.Id
			        };
			        Members.Set(user, new List<AllianceMembersListItemContext.Params>{data});
		        }
		        else
                {
                    SetMembers(user,user.Alliance.Membership.Members);
                }
            }

            _showMeFlag = !_showMeFlag;
	        string buttonText;
	        {
		        buttonText = Localizer.Instance.Localize(_showMeFlag ? "forms-allianceMembersForm-showMe" : "forms-allianceMissionForm-showAll");
	        }

            ButtonShowMeText.Set(buttonText);
        }

        public void OnCandidatesClick()
        {
            AppViewModel.Forms.Open(FormType.AllianceCandidatesForm);
        }
    }
}
