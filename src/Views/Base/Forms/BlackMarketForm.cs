/*
 * Black market form that, once opened, gives its own context the resource header view's context so
 * both refer to the same one.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls;

namespace Assets.Views.Base.Forms
{
	public class BlackMarketForm : Form<BlackMarketContext>
	{
		public HeaderResourcesView ResourceHeader;

		public override FormType Type
		{
			get { return FormType.BlackMarketForm; }
		}

		protected override void OnOpened()
		{
			Context.ResourceContext = ResourceHeader.Context;
		}
	}
}
