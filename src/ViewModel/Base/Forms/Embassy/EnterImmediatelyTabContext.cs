/*
 * Drives the embassy tab that lists alliance invitations followed by recommended alliances, loaded
 * from the server in pages of 50 as the user scrolls. LoadAlliances resets the paging state,
 * clears the list, adds the user's invitations first and then requests the first page. While the
 * tab is enabled, each change of LastScrollPosition requests the next page. Joining a listed
 * alliance or a random academy raises OnJoinInited and locks the join buttons. Declining an
 * invitation removes its row at once, and the whole list is rebuilt if the command is cancelled or
 * fails.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.ViewModel.Base.Forms.Embassy
{
	public class EnterImmediatelyTabContext : SimpleContext
	{
		const int ItemsCount = 50;

		public readonly Collection<AllianceListItemContext> Alliances = new Collection<AllianceListItemContext>();

		public readonly IntProperty LastScrollPosition = new IntProperty();
		public readonly IntProperty SelectedIndex = new IntProperty();
		public readonly BoolProperty ShowButton = new BoolProperty();
		public readonly BoolProperty LockJoinRandomButton = new BoolProperty();
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		public event Action OnJoinInited;

		/// <summary>
		/// _moveFrom is the server offset of the next page. _receivedCount counts raw server items,
		/// including ones filtered out. _oldCollectionCount is the list size after the previous
		/// page, invitations included.
		/// </summary>
		bool _headerSet;
		int _moveFrom;
		int _userLevel;
		int _oldCollectionCount;
		int _receivedCount;

		protected override void OnEnabled()
		{
			LastScrollPosition.OnChange += LoadAlliancesImpl;
		}

		/// <summary>
		/// Unsubscribing before resetting the scroll position keeps the reset to 0 from starting
		/// another load.
		/// </summary>
		protected override void OnDisabled()
		{
			LastScrollPosition.OnChange -= LoadAlliancesImpl;
			LastScrollPosition.Set(0);
		}

		public void LoadAlliances()
		{
			ResetFlags();
			Alliances.Set(null);
			LoadInvites();
			LoadAlliancesImpl();
		}

		void LoadAlliancesImpl()
		{
			// A short page means the server has no more items. After 50 received, the next page is
			// fetched from offset 50; after 73, nothing more is requested. At scroll position 0
			// the request is always made.
			if (LastScrollPosition.Value > 0 && _receivedCount%ItemsCount != 0)
				return;
		    new FindAppropriateAlliancesCmd(_userLevel, LanguageHelper.GetLanguage(AppModel.GetCurrentCulture().Name), _moveFrom, ItemsCount)
		        .IfOk(gameCmd =>
                {
                    var cmd = (FindAppropriateAlliancesCmd)gameCmd;
                    if (cmd == null || cmd.Response.Dto == null || cmd.Response.Dto.AllianceSearchItems == null)
                        return;
                    using (var user = AppModel.ReadUser())
                    {
                        Alliances.AddRange(
                            cmd.Response.Dto.AllianceSearchItems.Where(i => i != null && AppModel.AllianceNotes.Contains(i.AllianceId))
                            .Select(i =>
                            {
                                var fai = new AllianceListItemContext();
                                fai.Set(user, i.AllianceId);
                                fai.AllianceNote.OnJoinCmdInited += () =>
                                {
                                    if (OnJoinInited != null)
                                        OnJoinInited();
                                    DisableListItemButtons();
                                };
                                return fai;
                            }));
                        _moveFrom += ItemsCount;
                        // When a later page adds rows, the selection moves near the end of the
                        // earlier rows: with 50 rows before and 80 after, SelectedIndex becomes
                        // 48.
                        if (_oldCollectionCount != 0 && Alliances.Count != _oldCollectionCount)
                            SelectedIndex.Set(_oldCollectionCount - 2);

                        _oldCollectionCount = Alliances.Count;

                        ShowButton.Set(Alliances.Count != 0 && user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel);

                        // Rows added while a join is running are locked as well, since
                        // DisableListItemButtons only reached the rows present at the time.
                        if (AlliancesTabContext.JoinAllianceInProgress)
                            DisableListItemButtons();
                    }
                    // The recommended header goes on the first non-invitation row, once per reset.
                    if (!_headerSet)
                    {
                        var invite = Alliances.FirstOrDefault(a => !a.IsInvitation);
                        if (invite != null)
                        {
                            invite.SetHeader(Localizer.Instance.Localize("forms-embassyForm-recommendedGroupHeader"));
                            _headerSet = true;
                        }
                    }
                    _receivedCount += cmd.Response.Dto.AllianceSearchItems.Count;
                    ShowOverlay.Set(false);
                })
		        .IfStarting(s => ShowOverlay.Set(true))
		        .IfFinished(s => ShowOverlay.Set(false))
		        .Execute();
		}

		void LoadInvites()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// The user level read here is sent with every alliance search until the next load.
				_userLevel = user.Experience.Level;
				var items = new System.Collections.Generic.List<AllianceListItemContext>();
				for (int i = 0; i < user.Alliance.UserAllianceInvitations.Count; i++)
				{
					var curInvite = user.Alliance.UserAllianceInvitations.ElementAt(i);
					var fai = new AllianceListItemContext();
					// The loop index becomes the row's ItemIndex, which RemoveItem matches on.
					// Indexes are not renumbered after removals, so each id stays tied to its row.
					fai.SetIvitation(user, curInvite, i, true);
					fai.OnRemoveInvitationClick += RemoveInvitation;
					items.Add(fai);				
				}
                Alliances.AddRange(items);

				if (Alliances.Count != 0)
					Alliances.First().SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
			}
		}


		void RemoveInvitation(int id, UserAllianceInvitation invitation)
		{
		    // The row is removed as soon as the command starts. If the command is cancelled or
		    // fails, all paging state is reset and the list is loaded again.
		    new DeclineAllianceInvitationCmd(invitation)
		        .IfCancelledOrError(cmd =>
				{
					ResetFlags();
					Alliances.Set(null);
					LoadAlliancesImpl();
					LoadInvites();
				})
		        .IfStarting(cmd => RemoveItem(id))
		        .Execute();
		}

		void RemoveItem(int id)
		{
			int headerId = -1;
			int i;
			for (i = 0; i < Alliances.Count; i++)
			{
				if (Alliances[i].ItemIndex.Value != id) continue;
				if (!Alliances[i].IsInvitation) continue;

				Alliances.Remove(i);
				headerId = i;
				break;
			}
			// Only removing the first row, which carried the invitations header, needs a new
			// header. An id that matches no row leaves headerId at -1 and returns here.
			if (headerId != 0) return;
            var newHeader = Alliances.FirstOrDefault(a => a.IsInvitation);
		    if (newHeader == null) return;
            newHeader.ShowHeader.Set(true);
            newHeader.SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
		}

		void ResetFlags()
		{
			_headerSet = false;
			_receivedCount = 0;
			_oldCollectionCount = 0;
			_moveFrom = 0;
			SelectedIndex.Set(0);
			LockJoinRandomButton.Set(false);
		}

		public void OnEnterRandomAlliance()
		{
			bool enableMembership;
			using (var user = AppModel.ReadUser())
			{
				enableMembership = user.Experience.Level >= 5;
			}
			if (!enableMembership)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Alliance_IncorrectLevelToJoinAcademy"));
				return;
			}
		    // While the command runs, the random-join button is hidden and all join buttons are
		    // locked. An error unlocks the button and shows it again, and success reports the join
		    // to AppModel.Advertising.
		    new AllianceJoinRandomAcademyCmd()
		        .IfStarting(cmd =>
                {
                    ShowButton.Set(false);
                    if (OnJoinInited != null)
                        OnJoinInited();
                    DisableListItemButtons();
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassyForm-searchingForAcademyInProgress"));
                })
		        .IfOk(cmd => AppModel.Advertising.ReportJoinOrCreateAlliance())
		        .IfError(cmd =>
		        {
		            LockJoinRandomButton.Set(false);
		            ShowButton.Set(true);
		        })
		        .Execute();
		}

		void DisableListItemButtons()
		{
			LockJoinRandomButton.Set(true);
			foreach(var fI in Alliances)
                fI.LockActionButton(AllianceNoteContext.ButtonType.JoinAcademy);
		}
	}
}
