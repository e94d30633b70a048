/*
 * Fills one gem-extraction item view: an icon index chosen from the item and extractor type, how
 * many of that item the user owns, and whether its selection frame shows.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Popups.RemoveGemsPopup
{
    public class ExtractGemItemContext : SimpleContext
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly BoolProperty SelectionVisibility = new BoolProperty();

        public void Set(UserReadContext user, BlackMarketItem item, ExtractorType extractorType)
        {
            var count = ExtractGemHelper.GetExtractGemItemsCount(user, item);
            IconIndex.Set((int)ExtractGemHelper.GetExtractItemType(item, extractorType));
            Count.Set(count);
            // The free extractor is always selectable; other extractors are selectable only when
            // the user owns at least one item.
            SelectionVisibility.Set(extractorType == ExtractorType.FreeExtractor || count > 0);
        }
    }
}
