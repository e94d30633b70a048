/*
 * Builds the proto-crystal section of the black market by turning the user's caravan capacity
 * boosts, extra favorite user boosts and untouched drawings into parameter records that fill the
 * Items and Drawings lists. Each Refresh rebuilds both lists from the current user state.
 * Subscribe listens for added drawings, passing only those whose collected parts match their
 * type's part count. ShowHelp is a toggle that OnEnabled resets to hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.DatabaseEntities;
using Assets.Model.Base.Gameplay.Common;
using static Assets.Model.Base.Gameplay.Common.Resources;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Popups;
using ExtraFavoriteUsersBoostType = Assets.Model.Base.Gameplay.Shop.BlackMarket.Data.ExtraFavoriteUsersBoostTypeId;
using Technology = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketProtoCrystalsContext : RefreshableContext
	{
		#region Subclasser

		/// <summary>
		/// One list entry; only the fields that fit Type are filled, such as CaravanBoost for
		/// caravan rows and FavoriteUsersBoost for ForgottenFriend rows. CmdOkCallback is set only
		/// on drawing rows, where it marks that drawing as boosted.
		/// </summary>
		public class ProtoCrystallsParameters
		{
			public BlackMarketProtoCrystalsItemContext.ItemType Type;
			public CaravansCapacityBoostType CaravanBoost;
			public ExtraFavoriteUsersBoostType FavoriteUsersBoost;
			public int Count;
			public int Price;
			public int TechId;
			public Action CmdOkCallback;
		}
				
		#endregion Subclasser
		

		#region Variables

		public readonly ContextList<BlackMarketProtoCrystalsItemContext> Items = new ContextList<BlackMarketProtoCrystalsItemContext>();
		public readonly ContextList<BlackMarketProtoCrystalsItemContext> Drawings = new ContextList<BlackMarketProtoCrystalsItemContext>();
		public readonly BoolProperty ShowHelp = new BoolProperty();

		#endregion Variables

		#region Constructors

		public BlackMarketProtoCrystalsContext()
		{
			// empty
		}

		#endregion Constructors

		#region Private & Protected methods

		protected override void OnEnabled()
		{
			// The help panel starts hidden each time the context is enabled, whatever state it was
			// left in.
			ShowHelp.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// The predicate passes only drawings that arrive complete, for example 4 of 4 parts; a
			// drawing added with 2 of 4 parts is ignored here.
			Subscriber.Enable<SceneObject>(user.Drawings.OnAdded, o => o.DrawingInfo.PartsCollected == o.Type.DrawingInfo.PartsCount);
		}

		protected override void Refresh(UserReadContext user)
		{
			Items.Set(GetItems(user));
			// Items are rebuilt on every refresh. Drawings are listed only when the static data
			// defines proto-crystal technology ids, and otherwise the list is emptied so stale
			// rows do not remain.
			if (StaticData.Current.ProtoCrystalsTechnologiesIds != null)
				Drawings.Set(GetDrawings(user));
			else
				Drawings.Clear();
		}

		/// <summary>
		/// Lazily yields rows in a fixed order: the Small caravan boost, then the Big one, then one
		/// ForgottenFriend row per ExtraFavoriteUsersBoostType value in enum order. Both caravan
		/// rows share the current caravan-size technology id.
		/// </summary>
		private IEnumerable<ProtoCrystallsParameters> GetItems(UserReadContext user)
		{
			yield return new ProtoCrystallsParameters
			{
				Type = BlackMarketProtoCrystalsItemContext.ItemType.IncreaseCaravan,
				Count = user.Caravans.Capacity.GetCurrentBonusCount(CaravansCapacityBoostType.Small),
				CaravanBoost = CaravansCapacityBoostType.Small,
				TechId = user.Technologies.GetCurrent(TableStringConstants.ProtoCrystalsCaravanSize.ToId()).Id,
				Price = (int) user.Caravans.Capacity.GetIncreasePrice(CaravansCapacityBoostType.Small),
				CmdOkCallback = null
			};
			yield return new ProtoCrystallsParameters
			{
				Type = BlackMarketProtoCrystalsItemContext.ItemType.IncreaseCaravan,
				Count = user.Caravans.Capacity.GetCurrentBonusCount(CaravansCapacityBoostType.Big),
				CaravanBoost = CaravansCapacityBoostType.Big,
				TechId = user.Technologies.GetCurrent(TableStringConstants.ProtoCrystalsCaravanSize.ToId()).Id,
				Price = (int) user.Caravans.Capacity.GetIncreasePrice(CaravansCapacityBoostType.Big),
				CmdOkCallback = null
			};
			foreach (ExtraFavoriteUsersBoostType type in Enum.GetValues(typeof(ExtraFavoriteUsersBoostType)))
			{
				int empty = 0;
				int extraFavoriteUsers = user.RawGameData.Invitation.GetExtraFavoriteUsers(type);
				// Count stays 0 once the user has 50 or more extra favorite users of this type.
				// With 49, it takes the current bonus count for the type.
				if (extraFavoriteUsers < 50)
					empty = user.Caravans.Capacity.GetCurrentBonusCount(type);
				yield return new ProtoCrystallsParameters
				{
					Type = BlackMarketProtoCrystalsItemContext.ItemType.ForgottenFriend,
					Count = empty,
					FavoriteUsersBoost = type,
					TechId = StaticData.GetInfo<Technology>(StaticDataType.Technologies, TableStringConstants.ProtoCrystalsFavoriteUsers.ToId(), new object[0]).Id,
					Price = (int) user.Caravans.Capacity.GetFavoriteUsersIncreasePrice(type),
					CmdOkCallback = null
				};
			}
		}

		private IEnumerable<ProtoCrystallsParameters> GetDrawings(UserReadContext user)
		{
			// Only drawings with zero parts collected are offered. The foreach variable is fresh
			// on each iteration, so each callback boosts its own drawing.
			foreach (SceneObject drawing in user.Drawings.Collection)
			{
				if (drawing.DrawingInfo.PartsCollected == 0)
					yield return new ProtoCrystallsParameters
					{
						Type = BlackMarketProtoCrystalsItemContext.ItemType.Drawing,
						Price = (int) Specifications.Calc(IntProperty.ProtoCrystalsDrawingsPrice, drawing.Type, Enumerable.Empty<Modifier>(), 0.0),
						TechId = StaticData.GetInfo<Technology>(StaticDataType.Technologies, TableStringConstants.ProtoCrystalsDrawings.ToId(), new object[0]).Id,
						CmdOkCallback = () => user.Drawings.BoostedDrawing = drawing
					};
			}
		}

		protected void OnShowHelp()
		{
			// Flips the current flag, so successive calls alternate between shown and hidden.
			ShowHelp.Set(!(bool) ShowHelp);
		}

		#endregion Private & Protected methods
	}
}
