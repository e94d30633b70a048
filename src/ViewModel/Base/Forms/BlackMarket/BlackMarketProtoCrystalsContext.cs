using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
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

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketProtoCrystalsContext : RefreshableContext
	{
		#region Subclasser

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
			ShowHelp.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Only drawings whose collected part count has reached the type's total trigger a
			// refresh; partial additions are ignored.
			Subscriber.Enable<SceneObject>(user.Drawings.OnAdded, o => o.DrawingInfo.PartsCollected == o.Type.DrawingInfo.PartsCount);
		}

		protected override void Refresh(UserReadContext user)
		{
			Items.Set(GetItems(user));
			// With no proto-crystal technology ids configured, the drawing list is emptied rather
			// than left holding stale entries.
			if (StaticData.Current.ProtoCrystalsTechnologiesIds != null)
				Drawings.Set(GetDrawings(user));
			else
				Drawings.Clear();
		}

		/// <summary>
		/// Lazy sequence: yields the caravan boosts, then the extra favourite users boosts, in
		/// static data order.
		/// </summary>
		private IEnumerable<ProtoCrystallsParameters> GetItems(UserReadContext user)
		{
			foreach (CaravansCapacityBoostType boost in StaticData.Current.BlackMarketData.CaravansCapacityBoosts)
				yield return new ProtoCrystallsParameters { Type = BlackMarketProtoCrystalsItemContext.ItemType.CaravansBoost, CaravanBoost = boost };
			foreach (ExtraFavoriteUsersBoostType boost in StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts)
				yield return new ProtoCrystallsParameters { Type = BlackMarketProtoCrystalsItemContext.ItemType.ExtraFavouriteUsers, FavoriteUsersBoost = boost };
		}

		private IEnumerable<ProtoCrystallsParameters> GetDrawings(UserReadContext user)
		{
			// Only technologies with no drawing parts collected yet can be boosted.
			foreach (int techId in StaticData.Current.ProtoCrystalsTechnologiesIds)
				if (!user.Drawings.HasDrawingForTechnology(techId))
					yield return new ProtoCrystallsParameters { Type = BlackMarketProtoCrystalsItemContext.ItemType.Drawing, TechId = techId };
		}

		protected void OnShowHelp()
		{
			// Flips the current value; OnEnabled resets it to false each time the screen is
			// enabled.
			ShowHelp.Set(!(bool) (ReadProperty<bool>) ShowHelp);
		}

		#endregion Private & Protected methods
	}
}
