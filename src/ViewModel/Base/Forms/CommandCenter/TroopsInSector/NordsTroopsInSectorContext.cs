/*
 * Builds the sector view for the current user from three sources: the user's own troops, the
 * user's troop units held in the bunker in this sector, and allied reinforcement units that have a
 * state in the target sector. Refresh reads each source from the user context and hands it to its
 * own readonly sub-context. It overrides the base Refresh without calling it, so the inherited
 * TroopsInSectorList is not filled by this class, while the base subscriptions still apply. The
 * click handlers open the troop-sending form with a filter and order pair, or open the bunker form
 * on its troops tab.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
	public class NordsTroopsInSectorContext : TroopsInSectorContext
	{
		#region constructors

		public NordsTroopsInSectorContext()
		{

		}

		#endregion

		#region public properties

		/// <summary>
		/// Own troops and their per-type parameters are filled from the same Troops snapshot in
		/// Refresh.
		/// </summary>
		public readonly TroopsContext UserTroopsInSector = new TroopsContext();
		public readonly TroopsInfoParametersContext UserTroopsInSectorParameters = new TroopsInfoParametersContext();

		public readonly TroopsInfoParametersContext AllyTroopsParameters = new TroopsInfoParametersContext();
		/// <summary>
		/// Filled from the bunker unit query, not from the user's troops object.
		/// </summary>
		public readonly TroopsInfoParametersContext BunkerTroopsParameters = new TroopsInfoParametersContext();
        /// <summary>
        /// One row per allied reinforcement unit, built by UnitHelper.CreateAllyUnitsList.
        /// </summary>
        public readonly Collection<TroopInSectorItemContext> AllyTroopsInSector = new Collection<TroopInSectorItemContext>();

		#endregion

		#region unit loading

        protected override void Refresh(UserReadContext user)
        {
        	// Current user's troops		
			Troops currentTroops = user.Troops.Get();
			// currentTroops may be null: this call receives it as is, and the next line checks it
			// before reading CountByType.
			this.UserTroopsInSector.Set(user, currentTroops, "forms-troopsInfo-thisUserAllTroops-empty", TroopsOwnerType.Own);
			this.UserTroopsInSectorParameters.Set(user, currentTroops != null ? currentTroops.CountByType : null, TroopsFilterCategories.ThisUserAll, TroopsOwnerType.Own);

			// Troops in bunker.
			List<Unit> userSectorUnits = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker);
			// Only troop units owned by this user, in this sector, under the Bunker order are
			// counted.
			this.BunkerTroopsParameters.Set(user, userSectorUnits, TroopsFilterCategories.ThisUserInBunker, TroopsOwnerType.Own);

			// Allied troops in sector
			var alliedTroopsInSector = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Any, UnitFilterOwnerId.Ally, TroopsOrderId.Reinforcement)
											.Where(unit => unit.StateInTargetSector != null).OrderBy(unit => unit.UnitId).ToList();
			// Units with a null StateInTargetSector are dropped, and the rest are ordered by
			// UnitId so rows keep their order between refreshes.
			// TroopsInSectorContext.GetAllyTroopsOwners runs the same query.
			this.AllyTroopsInSector.Set(UnitHelper.CreateAllyUnitsList(user, alliedTroopsInSector, TroopsFilterCategories.AllyUnit, null, true, true));
			// Allied troops are marked as foreign, so the parameters are built for troops the user
			// does not own.
			this.AllyTroopsParameters.Set(user, alliedTroopsInSector, TroopsFilterCategories.AllyUnitsAll, TroopsOwnerType.Foreigh);
        }

		#endregion

		#region Onclick

		/// <summary>
		/// Owner and target are both the current user, and no sector payload or bunker troops are
		/// preselected, so the form starts from the filter and order alone.
		/// </summary>
		private void Send(TroopsFilterCategories filterCategory, TroopsOrderId orderId)
		{
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					TargetId = Model.Base.AppModel.UserId,
					OwnerId = Model.Base.AppModel.UserId
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = filterCategory,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public void OnClickSendToBunker()
		{
			// Sending starts from all of the user's troops, with the Bunker order.
			Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Bunker);
		}

		public void OnClickReturnFromBunker()
		{
			// Returning starts from the troops already in the bunker, with the Return order.
			Send(TroopsFilterCategories.ThisUserInBunker, TroopsOrderId.Return);
		}

		public void OpenBunker()
		{
			// Opens the bunker form directly on its troops info tab.
			AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
			{
				TabToOpen = BunkerContext.Tab.TroopsInfo
			});
		}

		#endregion
	}
}
