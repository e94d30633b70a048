/*
 * Lists the saleable troop types of one troop group for a unit shop tab. The tab passed to the
 * constructor is fixed; it provides Data and decides CurrentGroupId. Refresh fills Collection from
 * GetTroopsForCurrentTab, which filters the static scene object types and puts unlocked types
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
    public class UnitShopTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
    {
        private readonly UnitShopBaseContext.Tab _tab;

        public readonly ContextList<UnitShopItemContext> Collection = new ContextList<UnitShopItemContext>();

        public UnitShopTabContext(UnitShopBaseContext.Tab tab)
        {
            _tab = tab;
        }

        public override UnitShopBaseContext.Tab Data { get { return _tab; } }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            Collection.Set(GetTroopsForCurrentTab(user));
        }

        /// <summary>
        /// Maps the fixed tab to its troop group, and any tab not listed, such as a queue tab,
        /// falls back to Infantry.
        /// </summary>
        protected TroopsGroupId CurrentGroupId
        {
            get
            {
                var groupId = TroopsGroupId.Infantry;
                switch (_tab)
                {
                    case UnitShopBaseContext.Tab.Infantry:
                        groupId = TroopsGroupId.Infantry;
                        break;
                    case UnitShopBaseContext.Tab.Armoured:
                        groupId = TroopsGroupId.Armoured;
                        break;
                    case UnitShopBaseContext.Tab.Artillery:
                        groupId = TroopsGroupId.Artillery;
                        break;
                    case UnitShopBaseContext.Tab.Aerospace:
                        groupId = TroopsGroupId.Aerospace;
                        break;
                }
                return groupId;
            }
        }

        protected List<Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType> GetTroopsForCurrentTab(Model.Base.Gameplay.UserReadContext user)
        {
            // A type is kept only if it has troops info, has sale info with a nonzero limit, is
            // not a strategy unit, and belongs to the current group.
            var sotList = StaticData.Current.SceneObjectTypes.Where(sot => sot.TroopsInfo != null
                                                                           && sot.SaleableInfo != null
                                                                           && sot.SaleableInfo.Limit != 0
                                                                           && !((TroopsTypeId) sot.Id).IsStrategyUnit()
                                                                           && CurrentGroupId == sot.TroopsInfo.GroupId).ToList();
            // Unlocked types sort before locked ones, and ties are ordered by ascending Id; e.g. a
            // locked Id 3 sorts after an unlocked Id 7. Lock state is queried anew on every
            // comparison.
            sotList.Sort((left, right) =>
            {
                var leftLocked = user.Buying.GetBuyingObject(left).Buyable.IsLocked;
                var rightLocked = user.Buying.GetBuyingObject(right).Buyable.IsLocked;
                if (leftLocked && !rightLocked)
                {
                    return 1;
                }
                if (!leftLocked && rightLocked)
                {
                    return -1;
                }
                return left.Id.CompareTo(right.Id);

            });
            return sotList;
        }
    }
}
