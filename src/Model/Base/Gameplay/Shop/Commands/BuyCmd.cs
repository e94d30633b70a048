/*
 * Shared base for buying a scene object. Validate checks the object's structure and buyability and
 * works out the black market packs the next level needs. PreEdit takes those packs from the user,
 * Edit applies the tournament point changes carried in the Output, and Undo gives the packs back.
 * The pack requirement is kept in _removedPackTypes, so Validate must run before PreEdit or Undo
 * for the same purchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public abstract class BuyCmd : UserEditCmd<BuyCmd.Input, BuyCmd.Output>
	{
		public class Input
		{
			[Json("o")]
			public SceneObject SceneObject;
			[Json("n")]
			public bool BuyInstantly;
		}

		public class Output
		{
			[Json("i")]
			public long Id;
			[Json("p")]
			public Resources Price;
			[Json("c")]
			public int ConstructionBlockPrice;
			[Json("t")]
			public DateTime? Time;
			[Json("f")]
			public DateTime? FinishTime;
			[Json("g")]
			public List<Quests.Data.TournamentStatistics> TournamentUserPointsDiff;
		}

		/// <summary>
		/// Set in Validate from the object's type and next level; PreEdit removes exactly these
		/// packs and Undo adds them back.
		/// </summary>
		private Dictionary<int, int> _removedPackTypes;

		protected BuyCmd()
		{
			EventCategory = EventCategory.Shop;
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			SceneObject so = input.SceneObject;
			ValidateObject(so);

			if (input.BuyInstantly && !AppModel.Settings.Features.InstantBuyingEnabled)
				throw new ClientLogicException("Instant buying is disabled for current application");

			if (input.BuyInstantly && so.IsTroops)
				throw new ClientLogicException("Instant buying is disabled for troops.");

			if ((so.GraphicsInfo != null) && so.GraphicsInfo.IsHidden)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			if (so.Type.SaleableInfo == null)
				throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");

			// An object with a negative Id that already has a construction level above zero passes
			// only when its type is a technology.
			if (so.Id < 0 && so.ConstructionInfo != null && so.ConstructionInfo.Level > 0 && so.Type.TechnologyInfo == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			if (so.Type.IsBuilding && so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			// Plain purchases must pass Buyable.Status and instant ones
			// Buyable.StatusForInstantBuying; whichever applies must be CanBeBought.
			if ((!input.BuyInstantly && so.Buyable.Status != Users.BuyableStatus.CanBeBought) || 
				(input.BuyInstantly && so.Buyable.StatusForInstantBuying != Users.BuyableStatus.CanBeBought))
				throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Buy validation failed (error {0})", so.Buyable.Status);

			// Packs are priced for Level + 1, so an object at level 2 needs the packs listed for
			// level 3.
			_removedPackTypes = user.Shop.GetBlackMarketPacksPrice(input.SceneObject.Type, input.SceneObject.Level + 1);

			if (!user.BlackMarket.HasPackItems(_removedPackTypes))
				throw new ClientLogicException(ErrorCode.Shop_NotEnoughItems, "Not enough construction items");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			user.BlackMarket.TryRemovePackItems(_removedPackTypes);
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);
		}

		/// <summary>
		/// Only the packs are restored here; the tournament statistics applied in Edit are not
		/// reverted by this method.
		/// </summary>
		protected override bool Undo(UserEditContext user, Input input)
		{
			user.BlackMarket.AddPackItems(_removedPackTypes);
			return false;
		}

		private static void ValidateObject(SceneObject so)
		{
			ValidateType(so);
			ValidateInfos(so);
		}

		public static void ValidateType(SceneObject so)
		{
			SceneObjectType objectType = so.Type;
			if (objectType == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Type not founde");

			ValidateTypeInfo(objectType.BuildingInfo, so.BuildingInfo, "building");
			ValidateTypeInfo(objectType.TroopsInfo, so.TroopsInfo, "troops");
			ValidateTypeInfo(objectType.TechnologyInfo, so.TechnologyInfo, "technology");
			ValidateTypeInfo(objectType.DrawingInfo, so.DrawingInfo, "drawing");
		}

		/// <summary>
		/// Presence must match both ways: a type with troops info needs troops info on the object,
		/// and an object carrying drawing info fails when its type has none.
		/// </summary>
		private static void ValidateTypeInfo(object typeInfo, object objInfo, string infoName)
		{
			if (typeInfo != null && objInfo == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch,
					"The object (" + infoName + ") contains no object information");
			if (typeInfo == null && objInfo != null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch,
					"The object (not a " + infoName + ") contains redundant object information");
		}

		public static void ValidateInfos(SceneObject so)
		{
			ValidateInfo(so.TroopsInfo);
		}

		/// <summary>
		/// Only troops info is checked; null passes, and a count of zero or below fails.
		/// </summary>
		private static void ValidateInfo(TroopsObjInfo troopsInfo)
		{
			if (troopsInfo == null) return;
			if (troopsInfo.Count <= 0) throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Object troops information contains invalid count value");
		}
	}
}
