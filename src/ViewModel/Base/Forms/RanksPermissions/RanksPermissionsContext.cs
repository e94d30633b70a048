/*
 * Form for viewing and editing alliance rank permissions. Refresh rebuilds one
 * RankPermissionsItemContext per rank except Invited, filled from the alliance's stored
 * permissions, and gives edit rights and the apply button only to a leader. SaveChanges packs each
 * row's flags into an AlliancePermissionType bit set keyed by rank number and sends them in a
 * SaveAlliancePermissionsCmd, returning to the previous form on success. Each tooltip handler
 * shows one tooltip together with a shared collider, and OnHideTooltips clears all of them at
 * once.
 */
namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Alliances.Commands;
	using Assets.Model.Base.Gameplay.Alliances.Data;
	using Assets.Model.Base.Network.GameServer;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;

	public class RanksPermissionsContext : FormContext
	{
		public readonly Collection<RankPermissionsItemContext> PepmissionsItems = new Collection<RankPermissionsItemContext>();

		public readonly BoolProperty ShowApplyButton = new BoolProperty();

		/// <summary>
		/// Set with every tooltip; OnHideTooltips is the only method that turns it off.
		/// </summary>
		public readonly BoolProperty ShowTooltipCollider = new BoolProperty();

		public readonly BoolProperty ShowDiplomacyTooltip = new BoolProperty();

		public readonly BoolProperty ShowStatisticTooltip = new BoolProperty();

		public readonly BoolProperty ShowAntigenTooltip = new BoolProperty();

		public readonly BoolProperty ShowAllianceBoardTooltip = new BoolProperty();

		public readonly BoolProperty ShowChatTooltip = new BoolProperty();

		protected override void Initialize(UserReadContext user)
		{
			base.TitleText.Set(Localizer.Instance.Localize("forms-ranksPermissions-formTtile"));
		}

		protected override void Refresh(UserReadContext user)
		{
			AllianceMemberRankId? userRankId = user.Alliance.UserRankId;
			// A null rank id makes this false, so a user without a rank sees no apply button and
			// cannot edit rows.
			bool isLeader = userRankId.GetValueOrDefault() == AllianceMemberRankId.Leader && userRankId != null;
			this.ShowApplyButton.Set(isLeader);
			// Fresh item contexts are created on every refresh, so toggles made in the previous
			// items are not carried over.
			List<RankPermissionsItemContext> list = new List<RankPermissionsItemContext>();
			// Enum.GetValues returns the ranks sorted by value, which sets the row order.
			foreach (AllianceMemberRankId rankId in Enum.GetValues(typeof(AllianceMemberRankId)).Cast<AllianceMemberRankId>())
			{
				if (rankId != AllianceMemberRankId.Invited)
				{
					RankPermissionsItemContext rankPermissionsItemContext = new RankPermissionsItemContext();
					// The final argument lets rows be edited only by a leader; the Leader row
					// stays locked through the item's own check.
					rankPermissionsItemContext.Set(rankId, user.Alliance.Permissions.HasPermission(rankId, AlliancePermissionType.Diplomatic), user.Alliance.Permissions.HasPermission(rankId, AlliancePermissionType.Statistics), user.Alliance.Permissions.HasPermission(rankId, AlliancePermissionType.Antigen), user.Alliance.Permissions.HasPermission(rankId, AlliancePermissionType.AllianceBoard), user.Alliance.Permissions.HasPermission(rankId, AlliancePermissionType.ChatModerator), isLeader);
					list.Add(rankPermissionsItemContext);
				}
			}
			this.PepmissionsItems.Set(list);
		}

		public void SaveChanges()
		{
			// Maps each rank's numeric id to its combined permission bits; Add throws if two rows
			// carry the same rank id.
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			foreach (RankPermissionsItemContext item in this.PepmissionsItems)
			{
				// Starts from None and adds one bit per enabled flag. Example: a row with only
				// Statistics and ChatModerator on sends Statistics | ChatModerator.
				AlliancePermissionType alliancePermissionType = AlliancePermissionType.None;
				if (item.GetPermission(AlliancePermissionType.Diplomatic))
				{
					alliancePermissionType |= AlliancePermissionType.Diplomatic;
				}
				if (item.GetPermission(AlliancePermissionType.Statistics))
				{
					alliancePermissionType |= AlliancePermissionType.Statistics;
				}
				if (item.GetPermission(AlliancePermissionType.Antigen))
				{
					alliancePermissionType |= AlliancePermissionType.Antigen;
				}
				if (item.GetPermission(AlliancePermissionType.AllianceBoard))
				{
					alliancePermissionType |= AlliancePermissionType.AllianceBoard;
				}
				if (item.GetPermission(AlliancePermissionType.ChatModerator))
				{
					alliancePermissionType |= AlliancePermissionType.ChatModerator;
				}
				dictionary.Add((int)item.RankId, (int)alliancePermissionType);
			}
			// OpenPrevious runs only from the IfOk callback, so the form closes only once the
			// command reports success.
			new SaveAlliancePermissionsCmd(dictionary).IfOk(delegate(IGameCmd cmd)
			{
				AppViewModel.Forms.OpenPrevious();
			}).Execute();
		}

		public void OnTooltipDiplomacy()
		{
			this.ShowTooltipCollider.Set(true);
			this.ShowDiplomacyTooltip.Set(true);
		}

		public void OnTooltipStatistic()
		{
			this.ShowTooltipCollider.Set(true);
			this.ShowStatisticTooltip.Set(true);
		}

		public void OnTooltipAntigen()
		{
			this.ShowTooltipCollider.Set(true);
			this.ShowAntigenTooltip.Set(true);
		}

		public void OnTooltipAllianceBoard()
		{
			this.ShowTooltipCollider.Set(true);
			this.ShowAllianceBoardTooltip.Set(true);
		}

		public void OnTooltipChat()
		{
			this.ShowTooltipCollider.Set(true);
			this.ShowChatTooltip.Set(true);
		}

		/// <summary>
		/// Resets the collider and all five tooltips, whichever one was shown.
		/// </summary>
		public void OnHideTooltips()
		{
			this.ShowTooltipCollider.Set(false);
			this.ShowDiplomacyTooltip.Set(false);
			this.ShowStatisticTooltip.Set(false);
			this.ShowAntigenTooltip.Set(false);
			this.ShowAllianceBoardTooltip.Set(false);
			this.ShowChatTooltip.Set(false);
		}
	}
}
