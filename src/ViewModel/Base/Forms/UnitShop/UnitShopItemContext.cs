/*
 * Row of the unit shop for one unit type, showing its name, category, kind stats, how many the
 * user owns and how many the user can afford. Set marks the row dirty and flags a type change.
 * Refresh rebuilds the type-dependent text only after such a change and updates availability every
 * time. Counts are recomputed when the subscriber reports normalization, and the buyable object's
 * change event is also watched, so the row follows the user's state without Set being called
 * again.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopItemContext : RefreshableContext, ISettableContext<SceneObjectType>
	{
		/// <summary>
		/// Lets the name, category and kind text be built once per type instead of on every
		/// refresh.
		/// </summary>
		private bool _typeChanged;
		public readonly StringProperty  Name            = new StringProperty();
		public readonly StringProperty  Attack          = new StringProperty();
		public readonly StringProperty  Defense         = new StringProperty();
		public readonly StringProperty  ReconDefense    = new StringProperty();
		public readonly LongProperty    AvailableCount = new LongProperty();
		public readonly LongProperty    HasCount      = new LongProperty();
		public readonly BoolProperty    IsAttackingUnit = new BoolProperty();
		public readonly BoolProperty    IsDefensiveUnit = new BoolProperty();
		public readonly BoolProperty    IsReconUnit     = new BoolProperty();
		public readonly BoolProperty    IsAvailable     = new BoolProperty();
		public readonly StringProperty  TypeSprite      = new StringProperty();
		public readonly IntProperty     TroopCategoryId = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		public UnitShopItemContext()
		{}

		public void Set(SceneObjectType type)
		{
			// Returns early when Type.Set reports false, so no resubscription or rebuild happens.
			if (!Type.Set(type))
				return;
			MarkAsDirtyAndResubscribe();
			_typeChanged = true;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// A row without a type subscribes to nothing.
			if (Type.Value == null)
				return;
			Subscriber.Enable(user.Buying.GetBuyingObject(Type).Buyable.OnChanged);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (Type.Value == null)
				return;
			if (_typeChanged)
			{
				Name.Set(TroopsHelper.GetTroopNameString(user,Type));
				TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(Type.Value.Id));
				RefreshUnitKindInfo(user);
				_typeChanged = false;
			}
			// Lock state can change while the type stays the same, so it is updated on every
			// refresh.
			IsAvailable.Set(!user.Buying.GetBuyingObject(Type).Buyable.IsLocked);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			RefreshCounts(user);
		}

		private void RefreshUnitKindInfo(UserReadContext user)
		{
		    var kind = Type.Value.TroopsInfo.KindId;
			IsAttackingUnit.Set(kind == TroopsKindId.Attacking);
			IsDefensiveUnit.Set(kind == TroopsKindId.Defensive);
			IsReconUnit.Set(kind == TroopsKindId.Recon);
            // Only the stat string and sprite for the matching kind are set; the others keep their
            // earlier values.
            if (IsAttackingUnit)
			{
				Attack.Set(TroopsHelper.GetAttackString(user, Type, TroopsOwnerType.Own,true));
				TypeSprite.Set("attack_icon");
			}
			else if (IsDefensiveUnit)
			{
				Defense.Set(TroopsHelper.GetDefenderString(user, Type,true));
				TypeSprite.Set("defence_icon");
			}
			else if (IsReconUnit)
			{
				ReconDefense.Set(TroopsHelper.GetReconString(user, Type, null, TroopsOwnerType.Own));
				TypeSprite.Set("spy_action_icon");
			}
		}

		public void RefreshCounts(UserReadContext user)
		{
			var troops = user.Troops.Get().CountByType;
			var bunkerTroops = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker, new TroopsFilterHelper.FilterSettings());
			// Owned count is regular troops plus troops in this user's bunker; a type missing from
			// either dictionary adds 0.
			long count = !troops.ContainsKey(Type.Value.Id) ? 0 : troops[Type.Value.Id];
			count += !bunkerTroops.ContainsKey(Type.Value.Id) ? 0 : bunkerTroops[Type.Value.Id];
			HasCount.Set(count);
			var price = user.Shop.GetPrice(Type, 1, true);
			var resource = user.Resources.Raw;
			// Affordable count is the minimum, over each resource with a positive price, of stock
			// divided by price. Example: price 100 money and 5 titanite with stock 1000 and 20
			// gives min(10, 4) = 4.
			var canBuyValue = double.PositiveInfinity;
		    if (price.Money > 0) 
				canBuyValue = resource.Money / price.Money;
			if (price.GoldMoney > 0) 
				canBuyValue = System.Math.Min(canBuyValue, resource.GoldMoney / price.GoldMoney);
			if (price.Titanite > 0) 
				canBuyValue = System.Math.Min(canBuyValue, resource.Titanite / price.Titanite);
			if (price.Uranium > 0) 
				canBuyValue = System.Math.Min(canBuyValue, resource.Uranium / price.Uranium);
			if (price.Biochips > 0) 
				canBuyValue = System.Math.Min(canBuyValue, resource.Biochips / price.Biochips);
			AvailableCount.Set((int)(canBuyValue));
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.Default, null, TroopsOwnerType.Own));
		}
	}
}
