/*
 * Fills one non-strategy troop tab of the black market, attacking or defensive, from the static
 * black market troop list. The category given to the constructor both names the tab through Data
 * and picks which troop kinds GetTroops keeps. Refresh sorts the kept types in reverse
 * CompareTroops order and passes them to the overridable SetCollection.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketTroopsTabContext : ConstantTabContext<Categories>
    {
        private readonly Categories _category;

        public readonly ContextList<BlackMarketTroopsItemContext> Collection =
            new ContextList<BlackMarketTroopsItemContext>();
        
        public BlackMarketTroopsTabContext(Categories tab)
        {
            _category = tab;
        }

        protected override void Refresh(UserReadContext user)
        {
            var list = GetTroops(user).ToList();
            // ToList materialises the lazy GetTroops sequence once before sorting; the negation
            // reverses the CompareTroops order.
            list.Sort((cA, cB) => -TroopsHelper.CompareTroops(user, cA.Type, cB.Type,
                                                              TroopsHelper.CalculatePower(cA.Type),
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

                // Types whose sale end time is earlier than the user's normalization time are
                // skipped.
                if (trType.SaleToDateTime.HasValue && trType.SaleToDateTime.Value < user.Normalization.Time)
                {
                    continue;
                }

                var type = StaticData.Current.SceneObjectTypes.FirstOrDefault(t => t.Id == ((int) trType.TroopsTypeId));
                // Strategy units are excluded here because the strategy troops tab lists them.
                if (type == null || type.TroopsInfo == null || type.SaleableInfo == null ||
                    ((TroopsTypeId) type.Id).IsStrategyUnit())
                {
                    continue;
                }

                // Every category except AttackingTroops counts as defensive: the defensive tab
                // takes both Defensive and Recon kinds, while the attacking tab takes only
                // Attacking.
                var isDef = _category != Categories.AttackingTroops;
                if (isDef ? type.TroopsInfo.KindId != TroopsKindId.Defensive &&
                            type.TroopsInfo.KindId != TroopsKindId.Recon : type.TroopsInfo.KindId != TroopsKindId.Attacking)
                {
                    continue;
                }

                yield return new BlackMarketItemBaseContext.Parameters(1) {Type = type};
            }
        }

        public override Categories Data
        {
            get { return _category; }
        }
    }
}
