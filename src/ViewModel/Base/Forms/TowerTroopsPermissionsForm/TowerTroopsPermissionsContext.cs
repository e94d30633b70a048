/*
 * Shows alliance members with a single tower-troop permission flag each, where
 * State.IsReturnAttackPermissions picks which permission the title, the initial flags and the save
 * command refer to: true means returning troops, false means returning troops from slots. Refresh
 * pairs every member with whether their user id is in the chosen permitted set and sorts the items
 * by rank, with no rank filter. Saving sends the ids of the flagged members and returns to the
 * previous form only through the command's IfOk callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm
{
	public class TowerTroopsPermissionsContext : FormContext<TowerTroopsPermissionsContext.State>
	{
		public readonly Collection<MemberPermissionListItemContext> Members = new Collection<MemberPermissionListItemContext>();

		protected override void OnEnabled()
		{
			this.TitleText.SetLocalizedValue(this.CurrentState.IsReturnAttackPermissions ? "forms-towerTroopsPermissionsForm-formTitle" : "forms-towerTroopsPermissionsForm-returnTroopsFromSlot-formTitle");
		}

		protected override void Refresh(UserReadContext user)
		{
			var members = user.Alliance.Membership.Members;
			// The same flag that picks the title also picks which permitted set seeds the
			// checkboxes; a null set flags nobody.
			var permitted = this.CurrentState.IsReturnAttackPermissions ? user.Alliance.Towers.MembersPermittedToReturnTowerTroops : user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots;
			var res = this.SearchMembers(user, members, permitted);

			this.Members.Set(res);
		}

		private IEnumerable<MemberPermissionListItemContext> SearchMembers(UserReadContext user, IEnumerable<AllianceMember> members, ICollection<long> mpermitted)
		{
			if (!this.CurrentState.AllianceId.HasValue)
			{
				return null;
			}
			var itemsList = members.Select(member =>
			{
				var item = new MemberPermissionListItemContext().Set(user,
					member,
					this.CurrentState.AllianceId.Value,
					mpermitted != null && mpermitted.Contains(member.UserId));

				// Runs for every item built, so each Refresh registers the OnChange of the newly
				// created items with the form's subscriber.
				this.Subscriber.Enable(item.OnChange);

				return item;
			}).ToList();
			// Ascending by Rank, and not stable for members of equal rank.
			itemsList.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));

			return itemsList;
		}

		public void OnSaveChanges()
		{
			// Both branches send the ids of members whose HasPermission is set; only the command
			// type differs.
			if (this.CurrentState.IsReturnAttackPermissions)
			{
				var cmd = new SetMembersPermittedToReturnTowerTroopsCmd(Members.Where(m => m.HasPermission).Select(m => m.MemberId).ToList());
				// The form stays open if the command does not reach IfOk.
				cmd.IfOk(cmd_ => AppViewModel.Forms.OpenPrevious())
					.Execute();

				return;
			}

			var cmd2 = new SetMembersPermittedToReturnTowerTroopsFromSlots(Members.Where(m => m.HasPermission).Select(m => m.MemberId).ToList());
			cmd2.IfOk(cmd_ => AppViewModel.Forms.OpenPrevious())
				.Execute();
		}

		/// <summary>
		/// A null AllianceId makes the member list null. The Nords form shares this State type but
		/// reads only AllianceId.
		/// </summary>
		public class State 
		{
			public long? AllianceId;
			public bool IsReturnAttackPermissions;
		}
	}
}
