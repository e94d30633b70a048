/*
 * Drives the action-panel entry for the one inventory item being upgraded or powdered, picked by
 * the inventory type given at construction. Subscribe listens for inventory changes and the
 * normalized tick. GetCurrentItem maps the type to the matching item reference. GetItem,
 * GetBoostCost and SetProperty then resolve CurrentItem to get the timing info, the boost price
 * and the panel fields. Boosting and the boost form use the same CurrentItem, and OpenForm shows
 * the user info form on its Inventory tab.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.ActionPanel;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Nords.Forms.UserInfo;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
	public class ActionPanelInventoryContext : ActionPanelBaseHeroContext<SceneObject>
	{
		/// <summary>
		/// Selects which item GetCurrentItem reads. Only Upgrading and Powdering map to an item.
		/// </summary>
		private readonly InventoryType _inventoryType;

		public readonly IntProperty Rareness = new IntProperty();

		public ActionPanelInventoryContext(InventoryType type)
		{
			_inventoryType = type;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Inventory.OnInventoryChanged);
			Subscriber.EnableOnNormalized();
		}

		protected override UserRef<SceneObject> GetCurrentItem(UserReadContext user)
		{
			switch (_inventoryType)
			{
				case InventoryType.Upgrading:
					return new UserRef<SceneObject>(user, user.Inventory.UpgradingInventoryItem);
				case InventoryType.Powdering:
					return new UserRef<SceneObject>(user, user.Inventory.PowderingInventoryItem);
				default:
					// Any other type yields a default reference, so the panel has no item to show.
					return default(UserRef<SceneObject>);
			}
		}

		protected override ConstructionObjInfo GetItem(UserReadContext user)
		{
			var currentItem = CurrentItem.Get(user);
			// Null when the reference resolves to no item, so the base gets no construction info.
			return currentItem == null ? null : currentItem.ConstructionInfo;
		}

		protected override Resources GetBoostCost(UserReadContext user)
		{
			// The price is computed for whatever CurrentItem resolves to for this user.
			return user.Shop.GetInstantObjectBoostPrice(CurrentItem.Get(user));
		}

		#region Actions

		public override void OpenForm()
		{
			AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new NordsUserInfoContext.State(NordsUserInfoContext.Tab.Inventory));
		}

		protected override void ExecuteBoostCmd()
		{
			new BuyInventoryBoostCmd(CurrentItem, null).Execute();
		}

		[SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
		protected override BoostContext.State GetBoostContex()
		{
			return new BoostContext.State(CurrentItem);
		}

		#endregion

		protected override void SetProperty(UserReadContext user)
		{
			var current = CurrentItem.Get(user);
			InventoryItem.Set(current.TypeId);
			Name.Set(current.Type.Name.Value);
			Rareness.Set((int)current.Type.InventoryItemInfo.Rareness);
			// Level 0 shows an empty string instead of "0". Invariant culture keeps the digits the
			// same in every locale.
			Level.Set(current.Level != 0 ? current.Level.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
		}
	}
}
