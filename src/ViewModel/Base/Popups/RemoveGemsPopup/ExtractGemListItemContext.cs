/*
 * Backs one row of the gem-extraction list. Set works out the row's action from the extractor type
 * and how many of the item the user owns, keeps that action and the item id, and fills the texts,
 * the price and the nested item view. Click later reports the kept action and id to every
 * registered handler.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups.RemoveGemsPopup
{
    public class ExtractGemListItemContext : SimpleContext, ISettableContext2<ExtractGemListItemContext.Params>
    {
        public readonly ExtractGemItemContext Item = new ExtractGemItemContext();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly IntProperty ExtractorActionTypeId = new IntProperty();
        public readonly IntProperty ExtractorTypeId = new IntProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();

        public Action<ExtractorActionType, int?> OnClick;

        private ExtractorActionType _actionType;
        private int? _itemId;

        public void Set(UserReadContext user, Params data)
        {
            var count = ExtractGemHelper.GetExtractGemItemsCount(user, data.Item);
            // _actionType and _itemId are read by Click, so Set must run before the row is
            // clicked; until then Click reports the default action and a null id.
            _actionType = ExtractGemHelper.GetExtractGemActionType(data.ExtractorType, count);
            _itemId = data.Item == null ? (int?) null : data.Item.Id;
            // A price is shown only when the action sends the user to the market and an item
            // exists; otherwise the resources view gets null.
            Resources.Set(_actionType == ExtractorActionType.GoToMarket && data.Item != null
                ? data.Item.GetPrice(user)
                : null);
            Item.Set(user, data.Item, data.ExtractorType);
            Name.Set(ExtractGemHelper.GetExtractorName(data.ExtractorType, data.Item));
            Description.Set(ExtractGemHelper.GetExtractGemDescriptionText(data.Item, data.ExtractorType));
            ButtonText.Set(ExtractGemHelper.GetExtractGemButtonText(_actionType));
            ExtractorActionTypeId.Set((int)_actionType);
            ExtractorTypeId.Set((int)data.ExtractorType);
        }

        public ExtractGemListItemContext AddOnClickHandler(Action<ExtractorActionType, int?> handler)
        {
            // Handlers are combined with +=, so adding the same one twice makes it run twice;
            // returning this allows chaining right after construction.
            OnClick += handler;
            return this;
        }

        public void Click()
        {
            if (OnClick != null) OnClick(_actionType, _itemId);
        }

        public struct Params
        {
            public BlackMarketItem Item;
            public long GemId;
            public ExtractorType ExtractorType;
        }
    }
}
