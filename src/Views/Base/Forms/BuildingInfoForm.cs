/*
 * Declares the building info form view, bound to BuildingInfoContext, as
 * FormType.BuildingInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BuildingInfoForm : Form<BuildingInfoContext>
	{
		public override FormType Type 
		{
			get { return FormType.BuildingInfoForm; }
		}
	}
}
