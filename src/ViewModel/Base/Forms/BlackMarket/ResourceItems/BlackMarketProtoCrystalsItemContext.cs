/*
 * Shows one black-market offer priced in black crystals: a caravan capacity boost, extra
 * favourite-user slots, skill points, or one part of a technology drawing. Set copies the chosen
 * variant's data from its parameters and marks the context dirty. Refresh then builds the name,
 * price, description, sprite index and button text for that variant and pushes them to the bound
 * properties through SetData. OnClickCallback starts the matching purchase command, whose
 * callbacks mark the context dirty again so the row is redrawn. The drawing variant also records
 * in Refresh which drawing type and part to buy, and BuyDrawing later sends exactly that.
 */
namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	using System;
	using Assets.Model.Base;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
	using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Common.SceneObjects;
	using Assets.Model.Base.Gameplay.Locations;
	using Assets.Model.Base.Gameplay.Locations.Towers;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Base.Gameplay.Static.Data;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.Model.Base.Gameplay.Users;
	using Assets.Model.Base.Network.GameServer;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Forms.TechInfo;
	using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
	using Assets.ViewModel.Base.Popups;

	public class BlackMarketProtoCrystalsItemContext : BlackMarketItemBaseContext, Common.Contextes.ISettableContext<BlackMarketProtoCrystalsContext.ProtoCrystallsParameters>
	{
		/// <summary>
		/// Filled only by the Drawing case of Refresh; both the Subscribe filter and BuyDrawing
		/// read it, so neither matches a real drawing before the first drawing Refresh.
		/// </summary>
		private int _drawingTypeId;
		/// <summary>
		/// One-based number of the first uncollected part, computed in Refresh; BuyDrawing sends it
		/// minus one.
		/// </summary>
		private int _partNumber;
		private ItemType _itemType;
		/// <summary>
		/// Run only after a successful caravan or favourite-user purchase; skill-point and drawing
		/// purchases do not call it.
		/// </summary>
		private Action _cmdOkCallback;
		private CaravansCapacityBoostType _caravanBoostType;
		private ExtraFavoriteUsersBoostType _extraFavouriteUsersType;
		private int _extraSkills;
		/// <summary>
		/// Price for the skill-point variant only; the boost variants read their price from their
		/// boost type.
		/// </summary>
		private int _price;

		public readonly StringProperty CrystalsCount = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly IntProperty ItemSpriteIndex = new IntProperty();
		public readonly BoolProperty IsAvailable = new BoolProperty();
		/// <summary>
		/// Holds the "parts collected" text, which stays empty for every variant except drawings.
		/// </summary>
		public readonly StringProperty CollectedCount = new StringProperty();
		public readonly BoolProperty IsItem = new BoolProperty();
		public readonly IntProperty TechId = new IntProperty();
		public readonly BoolProperty Enable = new BoolProperty();

		/// <summary>
		/// The aliases share values: IncreaseCaravan equals CaravansBoost (0) and ForgottenFriend
		/// equals ExtraFavouriteUsers (1), so either name lands in the same switch case.
		/// </summary>
		public enum ItemType
		{
			CaravansBoost,
			IncreaseCaravan = CaravansBoost,
			ExtraFavouriteUsers,
			ForgottenFriend = ExtraFavouriteUsers,
			SkillPoints,
			Drawing
		}

		protected override void Subscribe(UserReadContext user)
		{
			// The lambda reads _drawingTypeId when a drawing is added, so the filter follows
			// whatever value the latest Refresh stored.
			this.Subscriber.Enable(user.Drawings.OnAdded, o => o.TypeId == this._drawingTypeId);
		}

		public void Set(BlackMarketProtoCrystalsContext.ProtoCrystallsParameters value)
		{
			// Only the fields of the chosen variant are overwritten, and fields from an earlier
			// Set stay as they were; a type not listed here leaves _itemType unchanged.
			switch (value.Type)
			{
				case ItemType.CaravansBoost:
					this._caravanBoostType = value.CaravanBoost;
					this._itemType = ItemType.CaravansBoost;
					break;
				case ItemType.Drawing:
					this.TechId.Set(value.TechId);
					this._itemType = ItemType.Drawing;
					break;
				case ItemType.ExtraFavouriteUsers:
					this._extraFavouriteUsersType = value.FavoriteUsersBoost;
					this._itemType = ItemType.ExtraFavouriteUsers;
					break;
				case ItemType.SkillPoints:
					this._extraSkills = value.Count;
					this._price = value.Price;
					this._itemType = ItemType.SkillPoints;
					break;
			}

			// Replaced on every call, even when the new callback is null.
			this._cmdOkCallback = value.CmdOkCallback;
			this.MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			var name = string.Empty;
			long crystalsCount;
			var description = string.Empty;
			var itemSpriteIndex = 0;
			var isAvailable = true;
			var buttonText = string.Empty;
			var isEnable = true;
			var isItem = true;
			var additionalDescriptionText = string.Empty;
			var localizer = Localizer.Instance;

			// Any other value throws ArgumentOutOfRangeException, so _itemType must be one of the
			// four listed variants.
			switch (this._itemType)
			{
				case ItemType.CaravansBoost:
					name = localizer.Localize("forms-blackMarket-protoCrystals-caravanBoost");
					crystalsCount = (long)this._caravanBoostType.Price.BlackCrystals;
					description = string.Format("+{0}%", this._caravanBoostType.BoostValue);
					itemSpriteIndex = 0;
					buttonText = localizer.Localize("forms-blackMarket-items-buttonBuyAndUse");
					isAvailable = true;
					break;
				case ItemType.ExtraFavouriteUsers:
					name = localizer.Localize("forms-blackMarket-protoCrystals-extraFavouriteUsers", StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
					crystalsCount = (long)this._extraFavouriteUsersType.Price.BlackCrystals;
					description = string.Format("+{0}", this._extraFavouriteUsersType.BoostValue);
					itemSpriteIndex = 1;
					buttonText = localizer.Localize("forms-blackMarket-items-buttonBuyAndUse");
					isAvailable = true;
					break;
				case ItemType.SkillPoints:
					name = localizer.Localize("forms-blackMarket-protoCrystals-skillPoint");
					crystalsCount = this._price;
					description = string.Format("+{0}", 1);
					itemSpriteIndex = 2;
					buttonText = localizer.Localize("forms-blackMarket-items-buttonBuy");
					isAvailable = true;
					break;
				case ItemType.Drawing:
					// -1 means no technology has been set, and a drawing cannot be priced or
					// described without one.
					if (this.TechId.Value == -1)
					{
						throw new InvalidOperationException("Not setted typeId");
					}

					var technology = StaticData.GetObjectType(this.TechId);
					var drawingObjectType = StaticData.GetDrawingForTechnology(this.TechId);
					var drawingObject = user.Drawings.GetDrawingForTechnology(this.TechId);
					this._drawingTypeId = drawingObjectType.Id;
					this._partNumber = 1;
					var collectedParts = 0;

					if (drawingObject != null && drawingObject.DrawingInfo != null && drawingObject.DrawingInfo.DrawingParts != null)
					{
						var parts = drawingObject.DrawingInfo.DrawingParts;

						// Picks the first part whose slot is 0, meaning it is not collected yet:
						// parts [1,1,0,0] give _partNumber 3. With no drawing, or with every part
						// collected, the value stays 1.
						for (var partIndex = 0; partIndex < parts.Length; partIndex++)
						{
							if (parts[partIndex] == 0)
							{
								this._partNumber = partIndex + 1;
								break;
							}
						}

						collectedParts = drawingObject.DrawingInfo.PartsCollected;
					}

					var drawingParts = drawingObjectType.DrawingInfo.PartsCount;
					// The buy button is disabled once every part is collected, for example 4 of 4.
					isEnable = collectedParts != drawingParts;
					name = technology.Name;
					crystalsCount = (long)drawingObjectType.DrawingInfo.PricePerPart.BlackCrystals;
					description = localizer.Localize("forms-blackMarket-protoCrystals-part", this._partNumber);
					itemSpriteIndex = 0;
					buttonText = localizer.Localize("forms-blackMarket-items-buttonBuy");
					isAvailable = true;
					// A drawing with zero parts shows no counter; otherwise the text is built
					// from, for example, collected 2 and total 4.
					additionalDescriptionText = drawingParts == 0 ? string.Empty : Localizer.Instance.Localize("forms-blackMarket-protoCrystals-partsCollected", collectedParts, drawingParts);
					// False marks the row as a drawing rather than a consumable item.
					isItem = false;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			this.SetData(name, crystalsCount, description, itemSpriteIndex, buttonText, isAvailable, additionalDescriptionText, isItem, isEnable);
		}

		private void SetData(string name, long crystalsCount, string description, int itemSpriteIndex, string buttonText, bool isAvailable, string additionalDescription, bool isItem, bool isEnable)
		{
			this.Name.Set(name);
			this.CrystalsCount.Set(crystalsCount);
			this.Description.Set(description);
			this.ItemSpriteIndex.Set(itemSpriteIndex);
			this.ButtonText.Set(buttonText);
			this.IsAvailable.Set(isAvailable);
			this.CollectedCount.Set(additionalDescription);
			this.IsItem.Set(isItem);
			this.Enable.Set(isEnable);
		}

		public void OnClick()
		{
			// Opens the tech info form for TechId, which only the drawing variant sets.
			AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(this.TechId));
		}

		public void OnClickCallback()
		{
			// Clicks are ignored while the app model is inactive.
			if (!AppModel.IsActive)
			{
				return;
			}

			// Each command's callbacks mark the context dirty so the row is refreshed after the
			// purchase starts, fails or is cancelled.
			switch (this._itemType)
			{
				case ItemType.CaravansBoost:
					new BuyCaravansCapacityBoostCmd(this._caravanBoostType.TypeId)
						.IfCancelledOrError(cmd => this.MarkAsDirty())
						.IfStarting(cmd => this.MarkAsDirty())
						.IfOk(cmd =>
						{
							this.MarkAsDirty();

							if (this._cmdOkCallback != null)
							{
								this._cmdOkCallback();
							}
						})
						.Execute();
					break;
				case ItemType.ExtraFavouriteUsers:
					new BuyExtraFavoriteUsersCmd(this._extraFavouriteUsersType.TypeId)
						.IfCancelledOrError(cmd => this.MarkAsDirty())
						.IfStarting(cmd => this.MarkAsDirty())
						.IfOk(cmd =>
						{
							this.MarkAsDirty();

							if (this._cmdOkCallback != null)
							{
								this._cmdOkCallback();
							}
						})
						.Execute();
					break;
				case ItemType.SkillPoints:
					new BuySkillPointsCmd(this._extraSkills)
						.IfCancelledOrError(cmd => this.MarkAsDirty())
						.IfStarting(cmd => this.MarkAsDirty())
						.IfOk(cmd => this.MarkAsDirty())
						.Execute();
					break;
				case ItemType.Drawing:
					this.CheckingDrawing();
					break;
			}
		}

		/// <summary>
		/// Takes the technology's required objects and keeps the last one that the user's list
		/// holds as a technology. If that prerequisite still has missing objects to buy, or is at
		/// construction level 0, the user must confirm first; otherwise the drawing is bought at
		/// once.
		/// </summary>
		private void CheckingDrawing()
		{
			var technology = new SceneObject();

			// The user context is disposed when the block ends, so every lookup it needs is done
			// inside the block.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var sceneObject = user.Technologies[this.TechId];
				var requiredObjects = sceneObject.RequiredObjects;

				foreach (var requiredObject in requiredObjects)
				{
					if (user.Technologies[requiredObject.TypeId] != null && user.Technologies[requiredObject.TypeId].IsTechnology)
					{
						technology = user.Technologies[requiredObject.TypeId];
					}
				}
			}

			if ((technology.Buyable != null && technology.Buyable.MissingObjects != null) || (technology.ConstructionInfo != null && technology.ConstructionInfo.Level == 0))
			{
				// Only a Yes answer buys; closing with No does nothing.
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-blackMarket-drawings-areYouSure"), DialogResult.Yes | DialogResult.No, false, result =>
				{
					if (result == DialogResult.Yes)
					{
						this.BuyDrawing();
					}
				});
			}
			else
			{
				this.BuyDrawing();
			}
		}

		protected void BuyDrawing()
		{
			// _partNumber is one-based, so part 3 is sent as index 2.
			new BuyBlackMarketOfferCmd(this._drawingTypeId, this._partNumber - 1)
						.IfCancelledOrError(cmd => this.MarkAsDirty())
						.IfStarting(cmd => this.MarkAsDirty())
						.Execute();
		}
	}
}
