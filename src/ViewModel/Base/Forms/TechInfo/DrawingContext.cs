/*
 * Shows one part of a technology's drawing and lets the user buy it. Set fills the bindable
 * properties and caches the drawing's scene-object type and per-part price, so it must run before
 * OnClick or BuyDrawing. OnClick checks the purchase conditions and opens a confirmation popup
 * whose callback is BuyDrawing. BuyDrawing checks funds through the mini bank helper and then runs
 * the black-market purchase command.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
    public class DrawingContext : SimpleContext
    {
        #region Properties

        public readonly BoolProperty IsCollected = new BoolProperty();
        public readonly IntProperty PartNumber = new IntProperty();
        public readonly IntProperty BlackCrystalsCount = new IntProperty();
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();
        public readonly IntProperty TechId = new IntProperty();

        #endregion

        #region Fields

        private SceneObjectType _drawingsSot;
        private Resources _price;

        #endregion

        #region Methods

        public DrawingContext Set(SceneObjectType type, bool isCollected, int partNumber)
        {
            // Passing the same type instance again, or null, leaves every property as it is, so a
            // new isCollected or partNumber with the same type is ignored.
            if (ReferenceEquals(Type.Value, type) || type == null)
                return this;

            Type.Set(type);
            TechId.Set(type.Id);
            IsCollected.Set(isCollected);
            PartNumber.Set(partNumber);

            _drawingsSot = StaticData.GetDrawingForTechnology(Type.Value.Id);
            _price = _drawingsSot.DrawingInfo.PricePerPart;

            // A collected part shows zero black crystals; otherwise the per-part crystal price is
            // cast to int.
            BlackCrystalsCount.Set(!isCollected ? (int)_price.BlackCrystals : 0);

            return this;
        }

        public void OnClick()
        {
            if (IsCollected.Value)
                return;

            // Part 2 of the airbase drawing gets only a message box here and never reaches any
            // purchase.
            if (Type.Value.Id == (int)TechnologyTypeId.Airbase && PartNumber.Value == 2)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawings-questDrawing"), DialogResult.Ok);
                return;
            }

            // The purchase is offered if the part costs black crystals, or else if no missing
            // requirement of the technology is itself a technology. The popup text depends on
            // whether the price includes gold.
            if (CheckProtoCrystals() || CheckPreviousTechnologies())
                AppViewModel.Popups.Open(PopupType.ResourceSpecifiedPurchaseConfirmationPopup, new ResourceSpecifiedPurchaseConfirmationContext.State
                {
                    Text = Localizer.Instance.Localize(_price.GoldMoney > 0
                         ? "popup-techInfo-buyDrawingDescription"
                         : "popup-techInfo-buyDrawingForProtoCrystalsDescription"),
                    Resources = _price,
                    OnClick = BuyDrawing
                });
            else
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawing-needPrevTechnologies"), DialogResult.Ok);
        }

        private bool CheckProtoCrystals()
        {
            return _price.BlackCrystals > 0;
        }

        private bool CheckPreviousTechnologies()
        {
            // The user is read through a disposable context that is released when the using block
            // ends.
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                SceneObject technology = user.Technologies[Type.Value.Id];

                var missingObjects = technology.Buyable.MissingObjects;

                // A null list means nothing is missing, so the check passes.
                return missingObjects == null || !missingObjects.Any(o =>
                           o.RequiredType == RequiredType.SceneObject && StaticData.GetObjectType(o.TypeId).IsTechnology);
            }
        }

        protected void BuyDrawing()
        {
            if (IsCollected.Value)
                return;

            // When the mini bank helper returns false, the confirmation popup is closed and
            // nothing is bought.
            if (!MiniBankHelper.CheckAndOpen(_price))
            {
                AppViewModel.Popups.Close(PopupType.ResourceSpecifiedPurchaseConfirmationPopup);
                return;
            }

            // The command takes a zero-based part index, so PartNumber 1 is sent as 0.
            new BuyBlackMarketOfferCmd(_drawingsSot.Id, PartNumber.Value - 1).Execute();
        }

        #endregion
    }
}
