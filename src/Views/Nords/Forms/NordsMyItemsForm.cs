/*
 * Form bound to NordsMyItemsContext that reports FormType.MyItemsForm.
 */
using System;
using Assets.ViewModel.Nords.Forms.MyItems;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms
{
	internal class NordsMyItemsForm : Form<NordsMyItemsContext>
	{
		public override FormType Type
		{
			get { return FormType.MyItemsForm; }
		}
	}
}
