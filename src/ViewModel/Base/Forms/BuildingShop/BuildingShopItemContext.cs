/*
 * Fills one shop row from a Data value. Set copies the type's name and id, the index and the lock
 * flag at once. The missing resources come later, in Refresh, from the user's buying object for
 * that type, and Subscribe ties that object's Buyable change event to the row. SetFake drops the
 * data, so subscribing, refreshing and clicking then do nothing.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Base.Forms.BuildingShop
{
	/// <summary>
	/// One building offered in the building shop: its name, the resources still missing for it and its lock mark. A click opens the
	/// building info form for buying it into the chosen slot.
	/// </summary>
	public class BuildingShopItemContext : RefreshableContext, IFakeableContext, ISettableContext<BuildingShopItemContext.Data>
	{
		public class Data
		{
			public SceneObjectType Type;
			public bool IsLocked;
			public int? SlotId;
			/// <summary>
			/// Passed on unchanged as the third value of the building info state when the row is
			/// clicked.
			/// </summary>
			public UserRef<SceneObject> CurrentRobotRef;
			public int Index;
		}

		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty TypeId = new IntProperty();
		public readonly IntProperty Index = new IntProperty();
		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly ResourcesContext MissingResources = new ResourcesContext();

		private Data _data;

		public void Set(Data value)
		{
			_data = value;
			Name.Set(value.Type.Name);
			TypeId.Set((int) value.Type.Id);
			Index.Set(value.Index);
			IsLocked.Set(value.IsLocked);
			// Missing resources are read only in Refresh, so marking the row dirty is what brings
			// them in line with the new type.
			MarkAsDirty();
		}

		public void SetFake()
		{
			_data = null;
			Name.Set(string.Empty);
			IsLocked.Set(true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// A fake row has no type, so there is no buying object to follow.
			if (_data != null)
				Subscriber.Enable(user.Buying.GetBuyingObject(_data.Type).Buyable.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_data == null)
				return;

			MissingResources.Set(user.Buying.GetBuyingObject(_data.Type).Buyable.MissingResources);
		}

		public void OnClick()
		{
			if (_data == null)
				return;

			AppViewModel.Forms.Open(FormType.BuildingInfoForm,
				new BuildingInfoContext.State(_data.Type, _data.SlotId, _data.CurrentRobotRef));
		}
	}
}
