/*
 * Holds one reward chest: its position index and the trophy items of the static bonus pack named
 * by a black market item id, turned into item contexts through TrophiesHelper.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using System;
using Assets.ViewModel.Base.Controls.TrophyItems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
	public class AllianceMissionChestContext : SimpleContext
	{
        public readonly IntProperty Index = new IntProperty();
        public readonly Collection<TrophyItemRegularContext> Items = new Collection<TrophyItemRegularContext>();

        public void Set(UserReadContext user, int index, BlackMarketItemId? itemId, Action callback = null)
		{
            Index.Set(index);

            // Without an item id only Index changes, and Items keeps whatever it held before.
            if (!itemId.HasValue)
                return;

            UserPrize bonus = StaticData.Current.BlackMarketData.StaticBonusPacks[(int)itemId.Value];
			// A missing pack entry also leaves Items unchanged.
			if (bonus == null)
			{
				return;
			}

			CollectionUtils.Set(Items, user, TrophiesHelper.GetTrophyItemContexts(user, bonus));
		}
	}
}
