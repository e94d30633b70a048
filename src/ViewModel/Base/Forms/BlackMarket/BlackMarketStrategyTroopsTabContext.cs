/*
 * Fills the strategy troops tab of the black market with one item per strategy unit type from the
 * static black market troop list. GetTroops filters that list lazily, and Refresh sorts the result
 * before handing it to SetCollection, which subclasses can override.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketStrategyTroopsTabContext : ConstantTabContext<Categories>
    {
        public readonly ContextList<BlackMarketTroopsItemContext> Collection =
            new ContextList<BlackMarketTroopsItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            var list = GetTroops(user).ToList();
            // Negating the comparison reverses the order TroopsHelper.CompareTroops gives for the
            // two types, which it compares using each type's calculated power.
            list.Sort(
                (cA, cB) =>
                -TroopsHelper.CompareTroops(user, cA.Type, cB.Type, TroopsHelper.CalculatePower(cA.Type),
                                            TroopsHelper.CalculatePower(cB.Type)));

            SetCollection(list);
        }

        protected virtual void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list)
        {
            Collection.Set(list);
        }

        private IEnumerable<BlackMarketItemBaseContext.Parameters> GetTroops(UserReadContext user)
        {
            var trs = StaticData.Current.BlackMarketData.TroopTypes;

            for (var i = 0; i < trs.Length; ++i)
            {
                var trType = trs[i];

                // Troops whose sale end time lies before the user's normalization time are
                // skipped; a type with no end time stays for sale.
                if (trType.SaleToDateTime.HasValue && trType.SaleToDateTime.Value < user.Normalization.Time)
                {
                    continue;
                }

                var type = StaticData.Current.SceneObjectTypes.FirstOrDefault(t => t.Id == ((int) trType.TroopsTypeId));

                // Types missing from the scene object list, lacking troop or sale info, or not
                // strategy units are left out.
                if (type == null || type.TroopsInfo == null || type.SaleableInfo == null ||
                    !((TroopsTypeId) type.Id).IsStrategyUnit())
                {
                    continue;
                }

                yield return new BlackMarketItemBaseContext.Parameters(1) {Type = type};
            }
        }

        public override Categories Data
        {
            get { return Categories.StrategyTroops; }
        }
    }
}
