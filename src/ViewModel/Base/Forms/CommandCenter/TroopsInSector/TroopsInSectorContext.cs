/*
 * Serves as the base context for the command-center sector list. Subscribe enables unit added,
 * removed and state-changed events plus troop changes. Refresh rebuilds the list as the general
 * troop categories from UnitHelper followed by one row per allied reinforcement unit. With no
 * allied units, a single unclickable empty row takes their place.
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
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.Bunker;

namespace Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
	public class TroopsInSectorContext : RefreshableContext
	{
		#region properties

		/// <summary>
		/// Holds category rows first, then allied unit rows or the single empty placeholder.
		/// </summary>
		public readonly Collection<TroopInSectorItemContext> TroopsInSectorList = new Collection<TroopInSectorItemContext>();

		#endregion

		#region constructors

		public TroopsInSectorContext()
		{

		}

		#endregion

	    #region unit loading

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
			Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Concat keeps the category rows ahead of the allied rows.
            this.TroopsInSectorList.Set(UnitHelper.GetCommandCenterTroopsCategories(user).Concat(TroopsInSectorContext.GetAllyTroopsOwners(user)));
        }

        /// <summary>
        /// Uses the same query as NordsTroopsInSectorContext: allied troop units with the
        /// Reinforcement order and a non-null StateInTargetSector, ordered by UnitId.
        /// </summary>
        private static IEnumerable<TroopInSectorItemContext> GetAllyTroopsOwners(UserReadContext user)
        {
            var units = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Any, UnitFilterOwnerId.Ally, TroopsOrderId.Reinforcement)
                .Where(unit => unit.StateInTargetSector != null).OrderBy(unit => unit.UnitId).ToList();
            if (units.Count == 0)
            {
                // The placeholder is both first and last in its group, and uses AllyUnitsAll so
                // the empty text fits the allied section.
                return new[]
				{
				    ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params
					{
						IsFirstInList = true,
					    Filter = TroopsFilterCategories.AllyUnitsAll,
						IsLastInList = true,
						IsUnclickable = true,
						ItemUsageType = TroopInSectorItemContext.UsageType.EmptyUnitInfo
					})
                };
            }

	        // First and last flags come from the index. With 3 units, index 0 is first and index 2
	        // is last; with 1 unit, both flags are true.
	        return units.Select((unit, i) => ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user,
	                new TroopInSectorItemContext.Params
                {
                    IsFirstInList = (i == 0),
                    IsLastInList = (i == units.Count - 1),
                    CurrnentUnit = unit,
	                Filter = TroopsFilterCategories.AllyUnit,
                    ItemUsageType = TroopInSectorItemContext.UsageType.UnitInfo
                }
            ));
        }

	    #endregion
	}
}
