/*
 * Black market form bound to NordsBlackMarketContext; it reports FormType.BlackMarketForm and adds
 * nothing else.
 */
using Assets.ViewModel.Nords.Forms.BlackMarket;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.BlackMarket
{
	public class NordsBlackMarketForm : Form<NordsBlackMarketContext>
	{
		public override FormType Type
		{
			get { return FormType.BlackMarketForm; }
		}

	}
}
