/*
 * Keeps a buyable state for every scene object type and for the user's existing buildings and
 * technologies, deciding for each whether it can be bought normally or instantly and what it
 * lacks. Update first fills a cache of template objects, then counts in-progress technologies,
 * then runs UpdateObjectsStatus over three collections. That status pass fills missing objects,
 * blocks and resources before GetBuyStatus reads them. Shop tabs are built once from static types
 * and later edited through TryAddToShopTabs and TryRemoveFromShopTabs, each raising
 * OnShopTabChanged with the tab number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Users
{
	public class BuyingWrapper
	{
		/// <summary>
		/// Template objects keyed by type id, created lazily by AddBuyObj and filled for all static
		/// types on the first Update.
		/// </summary>
		private readonly Dictionary<int, SceneObject> _buyingObjects = new Dictionary<int, SceneObject>();
		private readonly ConstructionData _constructionData;
		private readonly TechnologyCenter _technologyCenter;
		private readonly UserAccount _accountData;
		private readonly UserInvitationData _invitationData;
		private readonly UserWrapper _user;
		/// <summary>
		/// Set after the first Update has tried to add every static type, so later updates skip
		/// that scan.
		/// </summary>
		private bool _addedAll;
		/// <summary>
		/// Both counts are recomputed in Update and read by ObjectOfSameGroupInProgress to decide
		/// whether the technology queue is busy.
		/// </summary>
		public int UpgradingTechnologiesCount;
		public int DiscoveringTechnologiesCount;
		public EventNoExcept<int> OnShopTabChanged = new EventNoExcept<int>("Buying.OnShopTabChanged");

		public BuyingWrapper(User user, UserWrapper wrapper)
		{
			_constructionData = user.GameData.ConstructionData.MustBeUpdatable();
			_technologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
			_accountData = user.GameData.Account.MustBeUpdatable();
			_invitationData = user.GameData.InvitationData.MustBeUpdatable();
			_user = wrapper;
			// _user must be assigned before this call, since Update reads the sector through it;
			// the tabs are built only after the first status pass.
			UpdateOnFullUserRefresh();
			InitShopTabs();
		}

		/// <summary>
		/// Type ids excluded from instant buying; CheckIfInstantUpgradeIsAvailable rejects them
		/// before any price checks.
		/// </summary>
		private static readonly List<int> ObjectsForbiddenToBuyInstantly = new List<int> { 800 };

		public Dictionary<int, List<SceneObjectType>> ShopTabs { get; private set; }
		private List<ShopTabData> _tabsData;

		public SceneObject GetBuyingObject(SceneObjectType type)
		{
			if (type == null)
				return null;

			SceneObject so;

			// Falls back to creating and caching a template; types that are not buildings, troops
			// or technologies yield null and are not cached, so every call for them tries again.
			return _buyingObjects.TryGetValue(type.Id, out so) ? so : AddBuyObj(type);
		}

		public void UpdateOnFullUserRefresh()
		{
			Update(true, true);
		}

		public void Update(bool updateMissingObjects = false, bool updateAll = false)
		{
			if (!_addedAll)
			{
				// Runs once; after that, types missing from the cache are added only on demand by
				// GetBuyingObject.
				foreach (var sot in StaticData.Current.SceneObjectTypes.Where(sot => !_buyingObjects.ContainsKey(sot.Id)))
					AddBuyObj(sot);

				_addedAll = true;
			}

			// The counts must be set before the status pass because GetBuyStatus reads them
			// through ObjectOfSameGroupInProgress; built technologies in progress count as
			// upgrades, unbuilt ones as discoveries.
			var inProgressTechnologies = _technologyCenter.ReasearchedTechnologies.Where(x => x.InProgress).ToList();
			DiscoveringTechnologiesCount = inProgressTechnologies.Where(x => !x.IsBuilt).Count();
			UpgradingTechnologiesCount = inProgressTechnologies.Where(x => x.IsBuilt).Count();

			UpdateObjectsStatus(_buyingObjects.Values, updateMissingObjects, updateAll);
			UpdateObjectsStatus(_user.Sector.Buildings, updateMissingObjects, updateAll);
			UpdateObjectsStatus(_technologyCenter.ReasearchedTechnologies, updateMissingObjects, updateAll);
		}

		public bool TryAddToShopTabs(SceneObjectType type)
		{
			// Finds the one tab whose groups include the type's group; a type outside every tab
			// group is not added.
			var data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));

			if (data == null)
				return false;

			List<SceneObjectType> typesInTab = ShopTabs[(int)data.Tab];

			// Ids are compared so that a type already listed is not added twice and raises no
			// event.
			if (typesInTab.SingleOrDefault(sot => sot.Id == type.Id) == null)
			{
				typesInTab.Add(type);

				OnShopTabChanged.Enqueue((int)data.Tab);

				return true;
			}

			return false;
		}

		public bool TryRemoveFromShopTabs(SceneObjectType type)
		{
			// Removal happens only once the sector holds at least the type's limit; with a limit
			// of 3 and 2 built, this returns false and the type stays listed.
			if (type.SaleableInfo.Limit > _user.Sector.GetBuildings(type.Id).Count())
				return false;

			var data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));

			 if(data == null)
				 return false;

			if (ShopTabs[(int)data.Tab].Remove(type))
			{
				OnShopTabChanged.Enqueue((int)data.Tab);

				return true;
			}

			return false;
		}

		private void InitShopTabs()
		{
			// Runs at most once; later calls keep the existing tabs.
			if (ShopTabs != null)
				return;

			ShopTabs = new Dictionary<int, List<SceneObjectType>>();

			_tabsData = new List<ShopTabData>()
			                            {
											new ShopTabData{Tab = ShopTab.RegularBuildings, 
												Groups = new List<int> { BuldingGroup.Resource, BuldingGroup.Adcanced, BuldingGroup.Plan }, 
												ExcludeIds = new int[]{ Building.PortalId, Building.JumpGateId, Building.GuildWarPortalId } },
											new ShopTabData{Tab = ShopTab.DefensiveBuildings, 
												Groups = new List<int> { BuldingGroup.Defensive, BuldingGroup.ArmyCamp, BuldingGroup.HeroMenhir } }
			                            };

			// With this feature on, the defensive tab, which otherwise has no exclusions, hides
			// these two building ids.
			if (AppModel.Settings.Features.FilterTopAchievements)
			{
				var data = _tabsData.Find(d => d.Tab == ShopTab.DefensiveBuildings);
				data.ExcludeIds = new int[] { Building.LabyrinthId, Building.ChamberOfOrderId };
			}

			foreach (var data in _tabsData)
			{
				var sots = StaticData.Current.SceneObjectTypes.Where(sot =>
					sot.IsBuilding && sot.SaleableInfo != null &&
					data.Groups.Contains((int)sot.BuildingInfo.GroupId) &&
					(data.ExcludeIds == null || data.ExcludeIds.All(id => id != sot.Id)));

				// Each tab starts with only the types whose saleable limit is still above the
				// number already built in the sector.
				ShopTabs.Add((int)data.Tab, sots.Where(sot => sot.SaleableInfo.Limit > _user.Sector.GetBuildings(sot.Id).Count()).ToList());
			}
		}

		public SceneObject GetTheFastestResearchingTecnology()
		{
			List<SceneObject> techList = _technologyCenter.ReasearchedTechnologies;

			// Returns the in-progress technology with the least time left, or null when none is in
			// progress.
			return techList.Where(t => t.InProgress).OrderBy(t => t.ConstructionInfo.LeftTime).FirstOrDefault();
		}

		/// <summary>
		/// The checks run in order, and any failing one returns false; only buildings with an
		/// instant price and a nonzero construction time pass.
		/// </summary>
		public static bool CheckIfInstantUpgradeIsAvailable(SceneObject so)
		{
			SaleableLevelInfo instantPriceSettings = so.SaleableInfo;

			if (ObjectsForbiddenToBuyInstantly.Contains(so.TypeId))
				return false;

			if (instantPriceSettings == null)
				return false;

			if (instantPriceSettings.InstantPrice == null)
				return false;

			if (!so.IsBuilding) // If we can't create such objects right now, we always need normal buying
				return false;

			if (instantPriceSettings.ConstructionSeconds == 0) // We already will have resources, so instant buying is not availble in general case
				return false;

			return true;
		}

		#region Private methods
		private void UpdateObjectsStatus(IEnumerable<SceneObject> objects, bool updateMissingObjects = false, bool updateAll = false)
		{
			bool instantBuyingEnabled = AppModel.Settings.Features.InstantBuyingEnabled;

			foreach (var obj in objects)
			{
				// Unless updateAll is set, objects already at maximum level or not buyable keep
				// their status and are not recalculated.
				if (!updateAll && (obj.Buyable.Status == BuyableStatus.MaximumLevelReached || obj.Buyable.Status == BuyableStatus.CannotBeBought))
					continue;

				// Missing prerequisites are refreshed only on request; otherwise the previous list
				// stays, and GetBuyStatus still reads it.
				if (updateMissingObjects)
					obj.Buyable.MissingObjects = GetMissingObjects(obj.RequiredObjects);

				// These must be filled before GetBuyStatus, which reports NotEnoughResources from
				// them.
				obj.Buyable.MissingConstructionBlocks = GetMissingConstructionBlocks(obj);
				obj.Buyable.MissingResources = GetMissingResources(obj);

				var newBuyStatus = GetBuyStatus(obj);

				BuyableStatus newInstantStatus;
				// When instant buying is off or not allowed for this object, its instant status is
				// forced to CannotBeBought and its instant shortfall is cleared.
				if (instantBuyingEnabled
				    && CheckIfInstantUpgradeIsAvailable(obj))
				{
					obj.Buyable.MissingResourceForInstantBuying = GetMissingResources(obj, true);
					newInstantStatus = GetBuyStatus(obj, true);
				}
				else
				{
					newInstantStatus = BuyableStatus.CannotBeBought;
					obj.Buyable.MissingResourceForInstantBuying = null;
				}

				// Listeners are notified only when either status actually changes, not on every
				// pass.
				if (obj.Buyable.Status != newBuyStatus || obj.Buyable.StatusForInstantBuying != newInstantStatus)
				{
					obj.Buyable.Status = newBuyStatus;
					obj.Buyable.StatusForInstantBuying = newInstantStatus;
					obj.Buyable.OnChanged.Enqueue();
				}
			}
		}

		private BuyableStatus GetBuyStatus(SceneObject so, bool instantBuy = false)
		{
			// Status describes buying the next level, so a level-0 object is judged on level 1,
			// which is a first purchase.
			int nextLevel = so.Level + 1;

			SaleableTypeInfo saleableInfo = so.Type.SaleableInfo;

			// A type with a limit of 0 can never be bought new, though existing objects of that
			// type may still upgrade.
			if (saleableInfo == null || (nextLevel == 1 && saleableInfo.Limit == 0))
				return BuyableStatus.CannotBeBought;

			if (nextLevel > saleableInfo.LevelsCount)
				return BuyableStatus.MaximumLevelReached;

			var levelInfo = saleableInfo.GetLevelInfo(nextLevel);

			if (levelInfo.RequiredUserLevel.HasValue && _accountData.Level < levelInfo.RequiredUserLevel.Value)
				return BuyableStatus.LowUserLevel;

			// Limits and same-type rules apply only to the first purchase of a building or
			// technology; upgrades skip them.
			if (nextLevel <= 1)
			{
				if (so.IsTechnology || so.IsBuilding)
				{
					if (so.IsTechnology && _user.Technologies.HasActiveTechnology(so.Type.Id))
						return BuyableStatus.ObjectsLimitReached;

					//Count objects only for normal buildings and technologies
					var sObjects = _user.Sector.GetBuildingsByType(so.Type.Id).ToList();

					// With RequiresAllExistingMaxLevel set and one existing copy below its max
					// level, a new copy is refused even while under the limit.
					if (saleableInfo.RequiresAllExistingMaxLevel && sObjects.Any(o => o.Level != o.MaxLevel))
						return BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel;

					if (sObjects.Count >= saleableInfo.Limit)
						return BuyableStatus.ObjectsLimitReached;
				}
			}

			if (so.Buyable.MissingObjects != null)
				return BuyableStatus.RequiredObjectsMissing;

			// Instant purchases check the instant-price shortfall, and both paths also require
			// that no construction blocks are missing.
			if ((instantBuy ? so.Buyable.MissingResourceForInstantBuying : so.Buyable.MissingResources) != null || so.Buyable.MissingConstructionBlocks != 0)
				return BuyableStatus.NotEnoughResources;
			
			// Because && binds tighter than ||, an object already under construction is blocked
			// even for instant buying, while a busy queue blocks only normal buying.
			if (so.ConstructionInfo != null
				&& so.ConstructionInfo.ConstructionStartTime != null
				|| ObjectOfSameGroupInProgress(so) && !instantBuy)
			{
				return BuyableStatus.ObjectsOfSameGroupInProgress;
			}

			return BuyableStatus.CanBeBought;
		}

		/// <summary>
		/// For technologies, the answer comes from the counts set in Update: without the double
		/// queue, any running technology blocks; with it, discovering and upgrading each have one
		/// slot. For buildings, it compares running constructions with available workers.
		/// </summary>
		public bool ObjectOfSameGroupInProgress(SceneObject so)
		{
			SceneObjectType type = so.Type;

			if (type.IsTechnology)
			{
				bool isTechDiscovering = !so.IsBuilt;
				bool isTechUpgrading = !isTechDiscovering;

				if (!AppModel.Settings.Features.Technology.TechnologyDoubleQueueEnabled)
				{
					if (DiscoveringTechnologiesCount + UpgradingTechnologiesCount > 0)
						return true;
				}
				else if (isTechDiscovering && (DiscoveringTechnologiesCount < 1))
					return false;
				else if (isTechUpgrading && (UpgradingTechnologiesCount < 1))
					return false;
				else
					return true;
			}
			else if (type.IsBuilding)
			{
				// Non-functional buildings and type 800 never wait for a worker.
				if (!type.BuildingInfo.IsFunctional)
					return false;

				if (type.Id == 800)
					return false;

				List<DateTime> additionalWorkers = _constructionData.AdditionalWorkersExpireDateTimes;
				List<DateTime> dates = _user.Sector.GetBuildingFinishTimes(true);

				int defaultWorkers = _constructionData.ConstructionWorkersCount;
				int additionalWorkersCount = additionalWorkers != null ? additionalWorkers.Count : 0;
				int maximumWorkersCount = defaultWorkers + additionalWorkersCount;

				// Fewer running constructions than default workers means a default worker is free;
				// reaching default plus additional workers means none is.
				if (dates.Count < defaultWorkers)
					return false;
				if (dates.Count >= maximumWorkersCount)
					return true;

				// Otherwise the new object's finish time joins the list, sorted latest first, and
				// the latest ones go to default workers; the rest are paired with additional
				// workers taken from the end of their expiry list.
				DateTime ticksOfNewObjectEnd = _user.Normalization.Time.AddTicks(_constructionData.GetConstructionTicks(so));

				dates.Add(ticksOfNewObjectEnd);
				dates.Sort((time, dateTime) => -time.CompareTo(dateTime));

				dates = dates.Skip(defaultWorkers).ToList();

				if (additionalWorkers == null || additionalWorkers.Count == 0)
					return true;

				// With 2 default workers, 1 additional worker and 2 running jobs, adding the new
				// job and skipping 2 leaves the earliest finish time; if it is later than the
				// single expiry, the group counts as busy.
				for (int i = 0; i < dates.Count; i++)
				{
					int additionalWorkerIndex = additionalWorkers.Count - 1 - i;
					var additionalWorkDate = additionalWorkers[additionalWorkerIndex];
					if (dates[i] > additionalWorkDate)
						return true;
				}
			}

            return false;
		}

		private Resources GetMissingResources(SceneObject so, bool instantBuy = false)
		{
			// Price of the next level, instant or normal; a type without saleable info has no
			// shortfall.
			Resources saleableInfo = so.Type.SaleableInfo != null ? (instantBuy ? _user.Shop.GetInstantPrice(so.Type,so.NextLevel) : _user.Shop.GetPrice(so.Type, so.NextLevel, true)) : null;

			if (saleableInfo == null)
				return null;

			// The user's stock is copied, and the currencies the price does not use are zeroed in
			// the copy before comparing, so the user's own resources stay unchanged.
			Resources missingResources = _user.Resources.Raw.Clone();
			
			if ((int)saleableInfo.GoldMoney == 0)
				missingResources.GoldMoney = 0;
			if ((int)saleableInfo.Uranium == 0)
				missingResources.Uranium = 0;
			if ((int)saleableInfo.Titanite == 0)
				missingResources.Titanite = 0;
			if ((int)saleableInfo.Money == 0)
				missingResources.Money = 0;

			if (missingResources.GreaterOrEquals(saleableInfo))
				return null;
			
			return saleableInfo.Substract(_user.Resources.Raw);
		}

		private int GetMissingConstructionBlocks(SceneObject so)
		{
			// Now we identify construction blocks by got from free missions total sum. 
			// We not take it equals to SectorConstructionBlock.GetTotalSum()
			if (so.Type.SaleableInfo == null)
				return 0;

			int commonPrice = _user.Shop.GetConstructionBlockPrice(so.Type, so.NextLevel);
			int commonCountFree = _invitationData.ConstructionBlockCount;

			// Returns only the shortfall and never a negative value: a price of 5 with 3 free
			// blocks gives min(0, -2) * -1 = 2, and 7 free blocks give 0.
			return Math.Min(0, commonCountFree - commonPrice) * -1;
		}

		private ICollection<RequiredObject> GetMissingObjects(IEnumerable<RequiredObject> objects)
		{
			if (objects == null)
				return null;

			List<RequiredObject> lost = objects.Where(o => !_user.Shop.HasRequiredObject(o)).ToList();

			// Returns null rather than an empty list, so GetBuyStatus can detect missing
			// prerequisites with a null check.
			return lost.Count == 0 ? null : lost;
		}

		private SceneObject AddBuyObj(SceneObjectType sot)
		{
			SceneObject so = null;

			if (sot.IsBuilding)
				so = SceneObjectFactory.MakeBuyingBuilding(sot);
			else if (sot.IsTroop)
				so = SceneObjectFactory.MakeBuyingTroops(sot);
			else if(sot.IsTechnology)
				so = SceneObjectFactory.MakeBuyingTechnology(sot);

			if (so != null)
				_buyingObjects[sot.Id] = so;

			return so;
		}
		#endregion
	}
}
