/*
 * Lets an alliance member pick a new rank for another member and applies it with ChangeRankCmd.
 * Set builds one checkable item per AllianceMemberRankId, leaving out ranks the current user may
 * not assign. SelectRank keeps State.Rank and the items' check marks in step. Apply asks for
 * confirmation before making someone leader, and the popup closes, raising State.OnClose, once the
 * command finishes.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy;

namespace Assets.ViewModel.Base.Popups
{
public class ChangeRankContext : PopupContext<ChangeRankContext.State>
{
	public readonly Collection<RankListItemContext> Ranks = new Collection<RankListItemContext>();

	protected override void Set()
	{
		// Invited is the fallback when the user has no alliance or no rank, which leaves every
		// rank except Invited selectable.
		var currentUserRank = AllianceMemberRankId.Invited;
		using (var user = AppModel.ReadUserOrUseCurrent())
		{
			if (user.Alliance.HasAlliance && user.Alliance.UserRankId != null)
			{
				currentUserRank = user.Alliance.UserRankId.Value;
			}
		}
		var ranks = new List<RankListItemContext>();
		foreach (var item in Enum.GetValues(typeof(AllianceMemberRankId)))
		{
			var rank = (AllianceMemberRankId)(int) item;
			// Invited is never offered; a Deputy also cannot assign Deputy or Leader, so for a
			// Deputy the list holds only the remaining ranks.
			if (rank == AllianceMemberRankId.Invited ||
				(currentUserRank == AllianceMemberRankId.Deputy && (rank == AllianceMemberRankId.Deputy || rank == AllianceMemberRankId.Leader)))
			{
				continue;
			}
			ranks.Add(new RankListItemContext().Set(rank, CurrentState.Rank == rank, SelectRank));
		}
		Ranks.Set(ranks);
		// Syncs the check marks of the new items with State.Rank.
		SelectRank(CurrentState.Rank);
	}

    public override void ClosePopup()
    {
        base.ClosePopup();
        if (CurrentState.OnClose != null)
        {
            CurrentState.OnClose();
        }
    }

	public void Apply()
	{
		// Transferring leadership needs a Yes in the message box; No leaves the popup open and
		// sends nothing.
		if (CurrentState.Rank == AllianceMemberRankId.Leader)
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeRank-changeLeaderConfirmation"), DialogResult.Yes | DialogResult.No, true, result =>
			{
				if (result == DialogResult.Yes)
				{
					ReleaseApply();
				}
			});
		}
		else
		{
			ReleaseApply();
		}
	}

	private void ReleaseApply()
	{
		// The popup closes in IfFinished, so it closes whether the rank change succeeds or fails.
		var cmd = new ChangeRankCmd(CurrentState.UserId, CurrentState.Rank)
			.IfFinished(cmd1 => ClosePopup());
		cmd.Execute();
	}

	public void SelectRank(AllianceMemberRankId rank)
	{
		CurrentState.Rank = rank;
		foreach (var item in Ranks)
		{
			if (item.Rank == CurrentState.Rank)
			{
				item.Check();
			}
			else
			{
				item.Uncheck();
			}
		}
	}

	public class State
	{
		public AllianceMemberRankId Rank;
		public long UserId;
        
        public Action OnClose;
	}
}
}
