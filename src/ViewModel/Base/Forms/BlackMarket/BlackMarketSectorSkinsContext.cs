/*
 * Shows one item per sector skin type from static data. Initialize builds the items once, binding
 * each one to the user and its skin type. Subscribe listens to the sector's skin change event, and
 * Refresh then updates each existing item's data in place, so the list keeps its size.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketSectorSkinsContext : RefreshableContext
	{
		public readonly Collection<BlackMarketSectorSkinsItemContext> Collection = new Collection<BlackMarketSectorSkinsItemContext>();

		public BlackMarketSectorSkinsContext()
		{
			// empty
		}

		protected override void Initialize(UserReadContext user)
		{
			var collection = StaticData.Current.SectorSkinTypes.Select(type =>
			{
				var item = new BlackMarketSectorSkinsItemContext();
				item.Set(user, type);
				return item;
			});
			Collection.Set(collection);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Sector.OnSkinChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Items are kept and refreshed rather than rebuilt, so their bindings to skin types
			// stay fixed.
			foreach (BlackMarketSectorSkinsItemContext item in Collection)
				item.RefreshData();
		}
	}
}
