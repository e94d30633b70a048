/*
 * Builds the view state for a troop list split into five group contexts: infantry, armoured,
 * artillery, aerospace and robots. Each public Set overload reshapes its input and hands it to the
 * eight-argument Set. The inputs are battle totals and losses, foreign troops, raw id-to-count
 * maps or already grouped counts. That Set stores the kind filter, usage type and owner type in
 * fields, splits the troops by group, fills each group context and computes IsEmpty. The list
 * getters read those stored fields later, so a Set must run before GetTroopsList or
 * GetSectorAndBunkerTroopsList. The getters gather items from all groups, keep bunker items apart
 * and attach the caller's count-change handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.ViewModel.Base.Controls
{
	public class TroopsContext : RefreshableContext
	{
		/// <summary>
		/// Kind filter from the last Set; the list getters pass it to every group, so it decides
		/// which items they return.
		/// </summary>
		private TroopsKindId _kindIdfilter;

		private TroopsUsageType _troopsUsageType;
		private TroopsOwnerType _ownerType;

		public readonly TroopsGroupIdContext Infantry = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Armoured = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Artillery = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Aerospace = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Robots = new TroopsGroupIdContext();
		public readonly StringProperty EmptyText = new StringProperty();
		public readonly StringProperty EmptyBunkerText = new StringProperty();
		public readonly BoolProperty IsEmpty = new BoolProperty();

		/// <summary>
		/// Set to true by the battle-result overload only when losses exist and are not made only
		/// of robots; the other overloads leave it unchanged.
		/// </summary>
		public bool HasLossesForHospital { get; private set; }

		/// <summary>
		/// Shows a battle result. The list counts as empty when both inputs are null, when total is
		/// given but empty, or when total is null and losses are empty. With total null and
		/// non-empty losses, the list is still built from losses alone. The empty text is written
		/// after the inner Set.
		/// </summary>
		public void Set(UserReadContext user, Troops total, Troops looses, TroopsOrderId orderId, TroopsOwnerType ownerType)
		{
			_ownerType = ownerType;
			var emptyText = TroopsInfoHelper.GetBattleResultEmptyText(total, looses, orderId);
			var looseAndTotalIsNull = total == null && looses == null;
			var looseOrTotalIsEmpty = (total != null && total.IsEmpty) || (looses != null && looses.IsEmpty && total == null);
			var isEmpty = looseOrTotalIsEmpty || looseAndTotalIsNull;
			var troops = !isEmpty ? TroopsFilterHelper.ConvertTroopsList(total == null ? null : total.CountByType, looses == null ? null : looses.CountByType, true) : null;
			Set(user, troops, null, TroopMutationType.Forbidden, null, TroopsKindId.All, TroopsUsageType.Info, ownerType);

			EmptyText.Set(emptyText);

			HasLossesForHospital = looses != null && !looses.IsEmpty && !TroopsInfoHelper.CheckTroopsIsOnlyRobots(looses);
		}

		/// <summary>
		/// Shows another owner's troops with the alien-troops category and no kind restriction, as
		/// an info list with no bunker.
		/// </summary>
		public void Set(UserReadContext user, Troops total)
		{
			var filter = new TroopsFilterHelper.Filter
			{
				CategoryFilter = TroopsFilterCategories.AlienTroops,
				KindIdfilter = TroopsKindId.All
			};

			Set(user, total == null ? null : total.CountByType, filter, TroopsOwnerType.Foreigh, null, TroopsUsageType.Info);
		}

		/// <summary>
		/// Info list whose emptyText is a localization key translated here, unlike the overload
		/// below, which stores the text it is given as it is.
		/// </summary>
		public void Set(UserReadContext user, Troops total, string emptyText, TroopsOwnerType ownerType)
		{
			var troops = TroopsFilterHelper.ConvertTroopsList(total == null ? null : total.CountByType, null, false);
			Set(user, troops, null, TroopMutationType.Forbidden, null, TroopsKindId.All, TroopsUsageType.Info, ownerType);

			EmptyText.Set(Localizer.Instance.Localize(emptyText));
		}

		/// <summary>
		/// Selectable list of own troops; EmptyText is set before the grouping, from text the
		/// caller already prepared.
		/// </summary>
		public void Set(UserReadContext user, Dictionary<SceneObjectType, TroopsCount> troops, int? emitterLevel, TroopMutationType troopMutationType, string emptyText)
		{
			EmptyText.Set(emptyText);
			Set(user, troops, emitterLevel, troopMutationType, null, TroopsKindId.All, TroopsUsageType.Selectable, TroopsOwnerType.Own);
		}

		/// <summary>
		/// Path for raw id-to-count maps; the kind filter comes from filter, and the bunker empty
		/// text depends on whether that filter is Recon.
		/// </summary>
		public void Set(UserReadContext user, Dictionary<int, long> troops, TroopsFilterHelper.Filter filter, TroopsOwnerType ownerType, Dictionary<int, long> bunkerTroops, TroopsUsageType usageType)
		{
			var troopsList = TroopsFilterHelper.ConvertTroopsList(troops, null, false);
			Set(user, troopsList, null, TroopMutationType.Forbidden, bunkerTroops, filter.KindIdfilter, TroopsUsageType.Selectable, ownerType);

			EmptyText.SetLocalizedValue(TroopsInfoHelper.GetTroopslistEmptyText(usageType, filter));
			EmptyBunkerText.Set(TroopsInfoHelper.GetBunkerTroopslistEmptyText(filter.KindIdfilter == TroopsKindId.Recon));
		}

		/// <summary>
		/// Core overload that all the others reach. It stores filter, usage and owner in fields
		/// first because GetTroopGroupIdParams reads them when building each group's parameters.
		/// </summary>
		public void Set(UserReadContext user, Dictionary<SceneObjectType, TroopsCount> value, int? emitterLevel, TroopMutationType troopMutationType, Dictionary<int, long> bunkerTroops, TroopsKindId troopsKindId, TroopsUsageType usageType, TroopsOwnerType ownerType)
		{
			_kindIdfilter = troopsKindId;
			_troopsUsageType = usageType;
			_ownerType = ownerType;
			Dictionary<SceneObjectType, TroopsCount> infantry, armoured, artillery, aerospace, robots;
			TroopsSortingHelper.FillTroopsGroops(value, out infantry, out armoured, out artillery, out aerospace, out robots);

			Infantry.Set(user, GetTroopGroupIdParams(infantry, TroopsGroupId.Infantry, emitterLevel, troopMutationType, bunkerTroops));
			Armoured.Set(user, GetTroopGroupIdParams(armoured, TroopsGroupId.Armoured, emitterLevel, troopMutationType, bunkerTroops));
			Artillery.Set(user, GetTroopGroupIdParams(artillery, TroopsGroupId.Artillery, emitterLevel, troopMutationType, bunkerTroops));
			Aerospace.Set(user, GetTroopGroupIdParams(aerospace, TroopsGroupId.Aerospace, emitterLevel, troopMutationType, bunkerTroops));
			// The robots group is refreshed only when no emitter level is given, and then always
			// with mutation forbidden; with an emitter level it keeps whatever it held before.
			if (emitterLevel == null)
			{
				Robots.Set(user, GetTroopGroupIdParams(robots, TroopsGroupId.Robots, null, TroopMutationType.Forbidden, bunkerTroops));
			}

			// && binds tighter than ||, so the list is empty when none of the four non-robot
			// groups is visible, or when every troop in value sits entirely in the bunker.
			var isEmpty = !Infantry.IsVisible && !Armoured.IsVisible && !Artillery.IsVisible && !Aerospace.IsVisible || CheckIfSectorIsEmpty(value, bunkerTroops);

			IsEmpty.Set(isEmpty);
		}

		/// <summary>
		/// True when all is empty, or when every type in all has a bunker entry equal to its count
		/// (TotalCount, else LooseCount). For example, all {5:10} with bunker {5:10} gives true,
		/// while bunker {5:7} or no key 5 gives false. A null bunker map with a non-empty all gives
		/// false.
		/// </summary>
		private static bool CheckIfSectorIsEmpty(Dictionary<SceneObjectType, TroopsCount> all, IDictionary<int, long> bunkerTroops)
		{
			if (!all.Any())
			{
				return true;
			}
			if (bunkerTroops == null)
			{
				return !all.Any();
			}
			foreach (var pair in all)
			{
				if (bunkerTroops.ContainsKey(pair.Key.Id))
				{
					var value = bunkerTroops[pair.Key.Id];
					var count = pair.Value.TotalCount ?? pair.Value.LooseCount;
					if (value == count)
					{
						continue;
					}
				}
				return false;
			}
			return true;

		}

		/// <summary>
		/// Packs one group's troops with the filter, usage and owner stored by the last Set.
		/// </summary>
		private TroopsGroupIdContext.Params GetTroopGroupIdParams(Dictionary<SceneObjectType, TroopsCount> troops, TroopsGroupId groupId, int? emitterLevel, TroopMutationType troopMutationType, Dictionary<int, long> bunkerTroops)
		{
			return new TroopsGroupIdContext.Params {
				Troops = troops,
				GroupId = groupId, 
				FilterKindId = _kindIdfilter, 
				TroopsUsageType = _troopsUsageType, 
				TroopsOwnerType = _ownerType, 
				EmitterLevel = emitterLevel, 
				TroopMutationType = troopMutationType, 
				BunkerTroops = bunkerTroops
			};
		}

		/// <summary>
		/// Items come out in the order aerospace, artillery, armoured, infantry, robots.
		/// </summary>
		private List<TroopItemContext> GetKindIdFilteredTroops(UserReadContext user, TroopsKindId kindId)
		{
			return Aerospace.GetGroupIdTroopsList(user, kindId)
				.Concat(Artillery.GetGroupIdTroopsList(user, kindId))
				.Concat(Armoured.GetGroupIdTroopsList(user, kindId))
				.Concat(Infantry.GetGroupIdTroopsList(user, kindId))
				.Concat(Robots.GetGroupIdTroopsList(user, kindId))
				.ToList();
		}

		/// <summary>
		/// Mutates troops: an empty list gets one placeholder item carrying the sector or bunker
		/// empty text, so a first item always exists to hold the header set at the end. Handlers
		/// are added to every item, placeholder included.
		/// </summary>
		private void SetTroopItemUiDetails(UserReadContext user, ICollection<TroopItemContext> troops, Action<UserReadContext> onChangeCount, Action<UserReadContext, int> onChangeCountWithId, bool headerVisibility, bool isBunker)
		{
			if (troops.Count == 0)
			{
				var empty = new TroopItemContext();
				empty.Set(user, new TroopItemContext.Params {Sot = null, TroopType = TroopsItemHelper.TroopType.Empty});
				empty.SendTroop.SetEmpty(true, !isBunker ? EmptyText.Value : EmptyBunkerText.Value);
				troops.Add(empty);
			}
			foreach (var item in troops)
			{
				if (onChangeCountWithId != null)
				{
					item.SendTroop.OnSelectedCountChangeWithId += onChangeCountWithId;
				}
				if (onChangeCount != null)
				{
					item.SendTroop.OnSelectedCountChange += onChangeCount;
				}
			}
			{
				var title = isBunker ? "forms-troopsSending-troopsInBunker" : "forms-troopsSending-troopsInSectorTitle";
				troops.First().SendTroop.SetHeader(headerVisibility, Localizer.Instance.Localize(title));
			}
		}

		/// <summary>
		/// Same handler wiring as SetTroopItemUiDetails, but with no placeholder or header.
		/// </summary>
		private static void SetEmitterTroopUiDetails(IEnumerable<TroopItemContext> troops, Action<UserReadContext> onChangeCount, Action<UserReadContext, int> onChangeCountWithId)
		{
			foreach (var item in troops)
			{
				if (onChangeCountWithId != null)
				{
					item.SendTroop.OnSelectedCountChangeWithId += onChangeCountWithId;
				}
				if (onChangeCount != null)
				{
					item.SendTroop.OnSelectedCountChange += onChangeCount;
				}
			}
		}

		/// <summary>
		/// Merges the selected counts of four groups; robots are not included. Union drops only
		/// identical id-count pairs before the dictionary is built.
		/// </summary>
		public Dictionary<int, long> GetAllSelectedTroops()
		{
			return Infantry.GetGroupIdSelectedTroops()
				.Union(Armoured.GetGroupIdSelectedTroops())
				.Union(Aerospace.GetGroupIdSelectedTroops())
				.Union(Artillery.GetGroupIdSelectedTroops())
				.ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		/// <summary>
		/// The sector part always gets handlers, and a placeholder if empty; its header shows only
		/// when useBunker is true. Bunker items are still returned when useBunker is false, just
		/// without handlers. Sector items come first.
		/// </summary>
		public List<TroopItemContext> GetSectorAndBunkerTroopsList(UserReadContext user, Action<UserReadContext> onChangeCount, Action<UserReadContext, int> onChangeCountWithId, bool useBunker)
		{
			var troopItems = GetKindIdFilteredTroops(user, _kindIdfilter);
			var sectorOnly = troopItems.Where(t => !t.MarkedAsBunker).ToList();
			var bunkerOnly = troopItems.Where(t => t.MarkedAsBunker).ToList();

			SetTroopItemUiDetails(user, sectorOnly, onChangeCount, onChangeCountWithId, useBunker, false);
			if (useBunker)
			{
				SetTroopItemUiDetails(user, bunkerOnly, onChangeCount, onChangeCountWithId, true, true);
			}
			return sectorOnly.Union(bunkerOnly).ToList();
		}

		public List<TroopItemContext> GetTroopsList(UserReadContext user, Action<UserReadContext> onChangeCount, Action<UserReadContext, int> onChangeCountWithId)
		{
			// Bunker items are dropped here, and an empty result stays empty, with no placeholder
			// added.
			var troopItems = GetKindIdFilteredTroops(user, _kindIdfilter).Where(t => !t.MarkedAsBunker).ToList();
			SetEmitterTroopUiDetails(troopItems, onChangeCount, onChangeCountWithId);

			return troopItems;
		}
	}
}
