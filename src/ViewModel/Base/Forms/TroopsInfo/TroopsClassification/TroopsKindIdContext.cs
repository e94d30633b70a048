/*
 * Builds the troop item lists for one troops kind as TroopItemContext entries with selection
 * controls: regular troops, strategy troops and support-group troops. Set splits the incoming
 * troops with the sorting and sending helpers. It builds the regular items first and records which
 * support-group troops are present, then builds strategy items whose info depends on that record
 * and on the regular items' current selection. Strategy and support-group items subscribe to
 * OnSupportGroupChange, so a change of selection recomputes the strategy info of each item in
 * _strategyTroopsList. The select and unselect methods then read or change the selection across
 * the built lists.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
	public class TroopsKindIdContext : SimpleContext
	{
		public readonly BoolProperty IsVisible = new BoolProperty();

		public readonly Collection<TroopItemContext> RegularTroopsList = new Collection<TroopItemContext>();
		public readonly Collection<TroopItemContext> StrategyTroopsList = new Collection<TroopItemContext>();
		/// <summary>
		/// Strategy items built from StrategyTroops, kept apart from support-group items;
		/// RefreshStrategiesInfo and the select helpers work on this list.
		/// </summary>
		private readonly Collection<TroopItemContext> _strategyTroopsList = new Collection<TroopItemContext>();
		/// <summary>
		/// Every item built by CreateRegularTroopsList, support-group ones included; the public
		/// lists split them by id.
		/// </summary>
		private readonly Collection<TroopItemContext> _allRegularTroopsList = new Collection<TroopItemContext>();
		/// <summary>
		/// Regular and strategy items together; GetKindIdSelectedTroops and SelectCustomTroops read
		/// this list.
		/// </summary>
		private readonly Collection<TroopItemContext> _allTroopsList = new Collection<TroopItemContext>();

		public Dictionary<SceneObjectType, TroopsCount> StrategyTroops { get; private set; }

		public Dictionary<SceneObjectType, TroopsCount> RegularTroops { get; private set; }

		public readonly BoolProperty RegularTroopsVisibility = new BoolProperty();
		public readonly BoolProperty StrategyTroopsVisibility = new BoolProperty();
		
		private readonly Collection<TroopItemContext> _strategyGroup = new Collection<TroopItemContext>();
		private readonly Collection<TroopItemContext> _regularGroup = new Collection<TroopItemContext>();

		/// <summary>
		/// Strategy group first, then regular group, the same contents StrategyTroopsList and
		/// RegularTroopsList receive.
		/// </summary>
		public IEnumerable<TroopItemContext> KindIdTroops
		{
			get { return _strategyGroup.Concat(_regularGroup); }
		}

		private TroopsUsageType _troopsUsageType;
		private TroopsOwnerType _troopsOwnerType;
		private TroopMutationType _troopMutationType;

		/// <summary>
		/// Counts of support-group troops present in the input, keyed by scene object type id and
		/// filled by CreateRegularTroopsList.
		/// </summary>
		private Dictionary<int, long> _existantSupportGroupTroops = new Dictionary<int, long>();
		/// <summary>
		/// Counts held in a bunker per type id; may be null, and both builders check for that.
		/// </summary>
		private Dictionary<int, long> _bunkerTroops = new Dictionary<int, long>();

		public struct Params
		{
			public Dictionary<SceneObjectType, TroopsCount> Troops;
			public TroopsKindId KindId;
			public TroopsUsageType TroopsUsageType;
			public TroopsOwnerType TroopsOwnerType;
			public TroopMutationType TroopMutationType;
			public Dictionary<int, long> BunkerTroops;
		}

		public void Set(UserReadContext user, Params data)
		{
			_allTroopsList.Set(null);
			_allRegularTroopsList.Set(null);
			_strategyTroopsList.Set(null);
			_existantSupportGroupTroops.Clear();

			_troopsUsageType = data.TroopsUsageType;
			_troopsOwnerType = data.TroopsOwnerType;
			_troopMutationType = data.TroopMutationType;
			_bunkerTroops = data.BunkerTroops;

			RegularTroops = TroopsSendingHelper.GetRegularTroops(data.Troops);

			List<int> supportGroupTroops;
			StrategyTroops = TroopsSortingHelper.GetStrategyTroops(data.Troops, out supportGroupTroops);

			// Regular items must exist before strategy items, because
			// CreateStrategyTroopsCollection reads _allRegularTroopsList and the support-group
			// counts this call outputs.
			_allRegularTroopsList
				.Set(CreateRegularTroopsList(user, data.Troops, supportGroupTroops, out _existantSupportGroupTroops).ToList());

			// Support-group items are built as regular items but shown in the strategy list.
			var strategyTroopsList = _allRegularTroopsList
				.Where(troop => supportGroupTroops.Contains(troop.Id))
				.ToList();

			_strategyTroopsList.Set(CreateStrategyTroopsCollection(user, StrategyTroops, _existantSupportGroupTroops));

			RegularTroopsList.Set(_allRegularTroopsList.Where(troop => !supportGroupTroops.Contains(troop.Id)));

			StrategyTroopsList.Set(_strategyTroopsList.Concat(strategyTroopsList));

			_allTroopsList.AddRange(_allRegularTroopsList.Union(_strategyTroopsList));
			// Visibility follows the number of troops passed in, so the kind shows even if no item
			// was built for them.
			IsVisible.Set(data.Troops.Count > 0);

			_strategyGroup.Set(_strategyTroopsList.Concat(strategyTroopsList));
			_regularGroup.Set(_allRegularTroopsList.Where(troop => !supportGroupTroops.Contains(troop.Id)));
		}

		public void ClearCollections()
		{
			RegularTroopsList.Set(null);
			StrategyTroopsList.Set(null);
			_allTroopsList.Set(null);
			_strategyTroopsList.Set(null);
		}

		private IEnumerable<TroopItemContext> CreateRegularTroopsList(
			UserReadContext user,
			Dictionary<SceneObjectType, TroopsCount> troops,
			ICollection<int> supportGroupList,
			out Dictionary<int, long> presentSupportGroup)
		{
			var list = new List<TroopItemContext>();

			presentSupportGroup = new Dictionary<int, long>();
			foreach (var pair in troops)
			{
				// Types with support parameters get no item here.
				if (pair.Key.TroopsInfo.SupportParameters != null) continue;
				var sotId = pair.Key.Id;
				var sot = pair.Key;
				var troopsCount = pair.Value;

				// The support-group record takes TotalCount first, then LooseCount, then 0.
				var count = troopsCount.TotalCount ?? troopsCount.LooseCount ?? 0;
				var troopType = supportGroupList.Contains(sotId)
					? TroopsItemHelper.TroopType.Strategy
					: TroopsItemHelper.TroopType.Regular;

				if (troopType != TroopsItemHelper.TroopType.Regular)
					presentSupportGroup.Add(pair.Key.Id, count);


				// A bunker share gets its own item. With TotalCount 10 and 4 in the bunker, one
				// bunker item of 4 and one item of 6 are built. Without a TotalCount the bunker
				// entry is ignored.
				if (_bunkerTroops != null && _bunkerTroops.ContainsKey(sotId) && troopsCount.TotalCount != null)
				{
					var bunkerCount = _bunkerTroops[sotId];
					var bunkerTroopsCount = new TroopsCount { TotalCount = bunkerCount };
					var bunkerTroop = CreateTroopItem(user, sot, bunkerTroopsCount, troopType);
					bunkerTroop.MarkAsBunkerTroops();
					list.Add(bunkerTroop);

					if (troopType != TroopsItemHelper.TroopType.Regular)
						bunkerTroop.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;

					troopsCount.TotalCount -= bunkerCount;
				}

				// Skips the type when there is no loose count and no positive total is left, for
				// example when 4 of 4 troops are in the bunker.
				if (troopsCount.LooseCount == null && (troopsCount.TotalCount == null || troopsCount.TotalCount <= 0)) continue;
				var troop = CreateTroopItem(user, sot, troopsCount, troopType);
				list.Add(troop);

				if (troopType != TroopsItemHelper.TroopType.Regular)
					troop.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;
			}

			return list;
		}

		private TroopItemContext CreateTroopItem(UserReadContext user, SceneObjectType sot, TroopsCount troopsCount, TroopsItemHelper.TroopType troopType)
		{
			var context = new TroopItemContext();
			context.Set(user, new TroopItemContext.Params
			{
				Sot = sot,
				Count = troopsCount,
				TroopType = troopType,
				TroopsOwnerType = _troopsOwnerType,
				MutationType = _troopMutationType,
				UsageType = _troopsUsageType
			});

			return context;
		}

		private IEnumerable<TroopItemContext> CreateStrategyTroopsCollection(
			UserReadContext user,
			Dictionary<SceneObjectType, TroopsCount> troops,
			Dictionary<int, long> existantSupportTroops)
		{
			var list = new List<TroopItemContext>();
			// In Info usage the present counts are used as they stand; in any other usage the
			// current selection on the regular items decides the support group.
			var selectedTroops = _troopsUsageType == TroopsUsageType.Info
				? existantSupportTroops
				: TroopsSendingHelper.GetSelectedSupportGroup(_allRegularTroopsList, existantSupportTroops, _troopsUsageType);

			foreach (var pair in troops)
			{
				var sotId = pair.Key.Id;
				var sot = pair.Key;
				var troopsCount = pair.Value;

				if (_bunkerTroops != null && _bunkerTroops.ContainsKey(sotId) && troopsCount.TotalCount != null)
				{
					var bunkerCount = _bunkerTroops[sotId];
					var bunkerTroopsCount = new TroopsCount { TotalCount = bunkerCount };
					var bunkerTroop = CreateTroopItem(user, sot, bunkerTroopsCount, TroopsItemHelper.TroopType.Strategy);
					// Outside Info usage, the strategy info follows the selector's current value
					// rather than the owned count.
					var currentStrategyTroopsCount = _troopsUsageType == TroopsUsageType.Info
						? bunkerTroopsCount
						: new TroopsCount { LooseCount = null, TotalCount = (int)bunkerTroop.SendTroop.InputSelectorValue };

					var currentSgTroops = user.Troops.GetStrategyExistingSupportGroup(pair.Key, selectedTroops,
						currentStrategyTroopsCount.TotalCount ?? 0);

					bunkerTroop.MarkAsBunkerTroops();
					bunkerTroop.SetStrategyInfo(user, currentStrategyTroopsCount, currentSgTroops);
					bunkerTroop.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;

					list.Add(bunkerTroop);

					troopsCount.TotalCount -= bunkerCount;
				}

				// The same skip rule as for regular items, applied after the bunker share is taken
				// off.
				if (troopsCount.LooseCount == null && (troopsCount.TotalCount == null || troopsCount.TotalCount <= 0)) continue;

				var troop = CreateTroopItem(user, sot, troopsCount, TroopsItemHelper.TroopType.Strategy);
				// Loose troops follow the same rule as the bunker item: the owned count in Info
				// usage, the selector value otherwise.
				var looseTroopsCount = _troopsUsageType == TroopsUsageType.Info
					? troopsCount
					: new TroopsCount { LooseCount = null, TotalCount = (int)troop.SendTroop.InputSelectorValue };

				var sgTroops = user.Troops.GetStrategyExistingSupportGroup(pair.Key, selectedTroops, looseTroopsCount.TotalCount ?? 0);

				troop.SetStrategyInfo(user, looseTroopsCount, sgTroops);
				troop.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;

				list.Add(troop);
			}

			return list;
		}

		/// <summary>
		/// Handler for OnSupportGroupChange on every subscribed item. It recomputes the support
		/// group from the current selection and refreshes each strategy item with its own selector
		/// value.
		/// </summary>
		private void RefreshStrategiesInfo()
		{
			// Checks the public list, which also holds support-group items, while the loop covers
			// only _strategyTroopsList.
			if (StrategyTroopsList.Count == 0) return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				foreach (var troop in _strategyTroopsList)
				{
					var existingTroops = TroopsSendingHelper.GetSelectedSupportGroup(_allRegularTroopsList, _existantSupportGroupTroops, _troopsUsageType);
					var sgTroops	   = user.Troops.GetStrategyExistingSupportGroup(
						troop.StrategyTroop.SceneObjectType, existingTroops, troop.SendTroop.InputSelectorValue);
					troop.StrategyTroop.Refresh(user, sgTroops, new TroopsCount { TotalCount = troop.SendTroop.InputSelectorValue });
				}
			}
		}

		public Dictionary<int, long> GetKindIdSelectedTroops()
		{
			return TroopsSendingHelper.GetSelectedTroops(_allTroopsList);
		}

		/// <summary>
		/// Applies the limit to the regular items first, then to the strategy items.
		/// </summary>
		public void SelectAllKindIdTroops(Troops troopsLimit)
		{
			TroopsSortingHelper.SelectKindIdTroops(_allRegularTroopsList, troopsLimit);
			TroopsSortingHelper.SelectKindIdTroops(_strategyTroopsList, troopsLimit);
		}

		public void UnSelectAllKindIdTroops()
		{
			TroopsSortingHelper.UnSelectKindIdTroops(_allRegularTroopsList);
			TroopsSortingHelper.UnSelectKindIdTroops(_strategyTroopsList);
		}
		
		public void SelectCustomTroops(Dictionary<int, long> troops)
		{
			// Only items whose id is in the dictionary are changed, and the others keep their
			// selection; each count is cast to int.
			foreach (var troop in _allTroopsList.Where(troop => troops.ContainsKey(troop.Id)))
				troop.SendTroop.SelectCustomTroopsAmount((int)troops[troop.Id]);
		}
	}
}
