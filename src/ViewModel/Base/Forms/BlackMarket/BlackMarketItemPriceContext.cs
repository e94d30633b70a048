/*
 * Holds the displayed price of one black market item as a single resource type and amount, with an
 * optional old price for discounts. The main Set decides visibility and the resource type from the
 * given Resources, then writes the rounded amount; SetOldPrice reuses that resource type, so it
 * must follow a price Set.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketItemPriceContext : SimpleContext
    {
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly IntProperty Price = new IntProperty();
        public readonly IntProperty OldPrice = new IntProperty();
        public readonly BoolProperty HasDiscount = new BoolProperty();
        public readonly BoolProperty ShowPrice = new BoolProperty();
        
        public BlackMarketItemPriceContext()
        {
        }

        public void Set(Resources resources, bool isOwn)
        {
            // The price is hidden for owned items and when no price is given; a null price leaves
            // ResourceType and Price unchanged.
            ShowPrice.Set(resources != null && !isOwn);
            
            if (resources == null)
                return;
            
            ResourceType.Set((int)resources.ToResourcesType());
            SetValue(resources, Price);
        }
        
        /// <summary>
        /// A price of an item not owned yet.
        /// </summary>
        public void Set(Resources resources)
        {
            Set(resources, false);
        }

        public void Set(Resources price, bool isOwn, Resources oldPRice)
        {
            // The price must be applied first, since SetOldPrice depends on the ShowPrice and
            // ResourceType it sets.
            Set(price, isOwn);
            SetOldPrice(oldPRice);
        }

        public void SetOldPrice(Resources oldPRice)
        {
            SetValue(oldPRice, OldPrice);
        }

        /// <summary>
        /// Writes nothing while the price is hidden; otherwise it takes the amount of the current
        /// resource type and rounds it away from zero, so 2.5 becomes 3.
        /// </summary>
        private void SetValue(Resources resources, Property<int> property)
        {
            if (!ShowPrice)
                return;
            
            var fromType = resources.FromType(((ResourceTypeId) ResourceType.Value));
            property.Set((int)Math.Round(fromType, MidpointRounding.AwayFromZero));
        }
    }
}
