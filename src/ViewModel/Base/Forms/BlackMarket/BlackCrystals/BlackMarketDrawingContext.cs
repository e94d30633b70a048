/*
 * View model for one technology drawing offer, keyed by technology id. Set combines static data
 * (name, part count, price per part) with the user's drawing progress to find the next missing
 * part and to decide whether anything is left to buy. OnBuy checks the black-crystal price and
 * asks for confirmation when a required technology looks unavailable or unbuilt. BuyDrawing then
 * sends the purchase for the stored drawing type and part, and marks the context dirty when the
 * command starts, is cancelled or fails.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class BlackMarketDrawingContext : RefreshableContext, ISettableContext2<int>
    {
        /// <summary>
        /// _partNumber is 1-based for display; BuyDrawing turns it into a 0-based index.
        /// </summary>
        private int _partNumber;
        private int _drawingTypeId;

        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty AdditionalDesctiption = new StringProperty();
        public readonly BoolProperty IsEnabled = new BoolProperty();
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();

        public void Set(UserReadContext user, int value)
        {
            TechId.Set(value);
            // Stays at part 1 when the user has no drawing or no parts array.
            _partNumber = 1;
            var partsCount = 0;
            var partsCollected = 0;

            var drawingType = StaticData.GetDrawingForTechnology(TechId.Read());
            var technologyType = StaticData.GetObjectType(TechId.Read());
            Name.Set(technologyType != null ? technologyType.Name : string.Empty);
            if (drawingType != null)
            {
                _drawingTypeId = drawingType.Id;
                if (drawingType.DrawingInfo != null)
                {
                    partsCount = drawingType.DrawingInfo.PartsCount;
                    ItemPrice.Set(drawingType.DrawingInfo.PricePerPart);
                }
            }

            var playerDrawing = user.Drawings.GetDrawingForTechnology(TechId.Read());

            if (playerDrawing != null && playerDrawing.DrawingInfo != null && playerDrawing.DrawingInfo.DrawingParts != null)
            {
                // Finds the first part that is still zero and shows it 1-based. Parts [1, 1, 0, 1]
                // give i = 2, so _partNumber = 1 + 2 = 3. If every part is non-zero, it stays 1.
                for (var i=0; i < playerDrawing.DrawingInfo.DrawingParts.Length; i++)
                {
                    if (playerDrawing.DrawingInfo.DrawingParts[i] != 0)
                        continue;
                    
                    _partNumber += i;
                    break;
                }
                partsCollected = playerDrawing.DrawingInfo.PartsCollected;
            }

            // The offer stays enabled while parts remain. With no drawing info in static data,
            // both counts are 0, so the offer is disabled.
            IsEnabled.Set(partsCollected != partsCount);
            Description.SetLocalizedValue("forms-blackMarket-protoCrystals-part", _partNumber);
            // The collected-of-total line is left empty when the part count is 0.
            AdditionalDesctiption.Set(partsCount != 0 ? Localizer.Instance.Localize("forms-blackMarket-protoCrystals-partsCollected", partsCollected, partsCount) : string.Empty);
        }

        protected void BuyDrawing()
        {
            // Pre-decrement converts the 1-based part number to the 0-based index the command
            // receives, so 3 becomes 2.
            var command = new BuyBlackMarketOfferCmd(_drawingTypeId, --_partNumber);
            command
                .IfCancelledOrError(cmd => MarkAsDirty())
                .IfStarting(cmd => MarkAsDirty())
                .Execute();
        }

        public void OnBuy()
        {
            if (!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, ItemPrice.Price))
                return;

            // Picks the last of the technology's required objects that exists in the user's
            // technologies and is a technology. If none qualifies, the newly created SceneObject
            // is what gets checked below.
            var playerTech = new SceneObject();
            using (var readUser = AppModel.ReadUserOrUseCurrent())
            {
                var drawingTechnology = readUser.Technologies[TechId.Read()];
                var requiredObjects = drawingTechnology.RequiredObjects;
                foreach (var requiredObject in requiredObjects)
                {
                    if (readUser.Technologies[requiredObject.TypeId] == null || !readUser.Technologies[requiredObject.TypeId].IsTechnology)
                        continue;
                    playerTech = readUser.Technologies[requiredObject.TypeId];
                }
            }
            // Asks first when that technology still has missing objects or is at construction
            // level 0; only a Yes answer buys. Otherwise the drawing is bought at once.
            if ((playerTech.Buyable != null && playerTech.Buyable.MissingObjects != null) || (playerTech.ConstructionInfo != null && playerTech.ConstructionInfo.Level == 0))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-blackMarket-drawings-areYouSure"),
                DialogResult.Yes | DialogResult.No, false,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            BuyDrawing();
                        }
                    });
            }
            else 
                BuyDrawing();
        }

        public void OnClick()
        {
            // Opens the technology info form for this drawing's technology.
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Read()));
        }
    }
}
