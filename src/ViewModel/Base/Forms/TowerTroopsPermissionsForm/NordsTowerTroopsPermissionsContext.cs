/*
 * Builds an editable list of alliance members that shows both tower-troop permissions at once, and
 * saves the two permission lists as two commands run one after the other. Refresh reads the
 * alliance membership, skips members in the three low ranks, flags each member by whether their
 * user id is in each permitted set, and sorts the items by rank. Saving sends the return-troops
 * list first, then the from-slots list from the first command's finished callback, and then goes
 * back to the previous form.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm
{
	public class NordsTowerTroopsPermissionsContext : FormContext<TowerTroopsPermissionsContext.State>
	{
		/// <summary>
		/// Replaced as a whole on every Refresh; OnSaveChanges reads the per-item flags from here.
		/// </summary>
		public readonly Collection<NordsMemberPermissionListItemContext> Members = new Collection<NordsMemberPermissionListItemContext>();

		protected override void Initialize(UserReadContext user)
		{
			this.TitleText.Set(Localizer.Instance.Localize("forms-towerTroopsPermissionsForm-formTitle"));
		}

		protected override void Refresh(UserReadContext user)
		{
			this.Members.Set(this.SearchMembers(user));
		}

		private IEnumerable<NordsMemberPermissionListItemContext> SearchMembers(UserReadContext user)
		{
			// Without an alliance id the member list is set to null rather than to an empty list.
			if (!this.CurrentState.AllianceId.HasValue)
			{
				return null;
			}
			// Either set may be null, and a null set flags no member at all.
			var returnAttackPermission = user.Alliance.Towers.MembersPermittedToReturnTowerTroops;
			var fromSlotPermission = user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots;
			var itemsList = (from member in user.Alliance.Membership.Members
				where !user.Alliance.CheckIsOneOfThreeLowRangs(member)
				select new AllianceMembersListItemContext.Params
				{
					Member = member,
					AllianceId = this.CurrentState.AllianceId.Value,
					HasReturnAttackPermission = returnAttackPermission != null && returnAttackPermission.Contains(member.UserId),
					HasReturnFromSlotPermission = fromSlotPermission != null && fromSlotPermission.Contains(member.UserId)
				}).Select(data =>
				{
					var item = new NordsMemberPermissionListItemContext();
					item.Set(user, data);
					return item;
				}).ToList();
			// Ascending by Rank; List.Sort is not stable, so members of equal rank may come out in
			// any order.
			itemsList.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));

			return itemsList;
		}

		public void OnSaveChanges()
		{
			var cmd = new SetMembersPermittedToReturnTowerTroopsCmd(
				Members.Where(m => m.PermissiontSet).Select(m => m.MemberId).ToList());

			// The from-slots list is sent only from this command's IfFinished callback, so the two
			// saves run in sequence rather than side by side.
			cmd.IfFinished(cmd_ => SetPermissionsToReturnTowerTroopsFromSlots())
					.Execute();
		}

		private void SetPermissionsToReturnTowerTroopsFromSlots()
		{
			var cmd = new SetMembersPermittedToReturnTowerTroopsFromSlots(
				Members.Where(m => m.ReturnFromSlotPermissiontSet).Select(m => m.MemberId).ToList());

			// The form is left only after the second command finishes.
			cmd.IfFinished(cmd_ => AppViewModel.Forms.OpenPrevious())
				.Execute();
		}
	}
}
