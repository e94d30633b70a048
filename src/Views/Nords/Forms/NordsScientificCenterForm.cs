/*
 * Scientific center form that keeps Separator's height at Target's height plus Offset and then
 * refreshes Layout. Start applies this once and then again on each Target size change.
 */
using System;

using Assets.ViewModel.Base;
using Assets.ViewModel.NORDS.Forms.ScientificCenter;
using Assets.Views.Base;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Extensions.Bindings.UI;

namespace Assets.Views.Nords.Forms
{
	public class NordsScientificCenterForm : Form<NordsScientificCenterContext>
	{
		public UIWidget Target;
		public UIWidget Separator;
		public VirtualLayoutBinding Layout;

		public int Offset = 100;
	 
		public override FormType Type
		{
			get { return FormType.ScientificCenterForm; }
		}

		public void Start()
		{
			OnTargetSizeChanged();

			if (Target)
			{
				Target.OnSizeChanged += OnTargetSizeChanged;
			}
		}

		private void OnTargetSizeChanged()
		{
			if (Separator)
			{
				// Example: a Target 300 high with Offset 100 gives a separator 400 high.
				Separator.height = Target.height + Offset;
			}

			if(Layout)
			{
				Layout.UpdateContext();
			}
		}
	}
}
