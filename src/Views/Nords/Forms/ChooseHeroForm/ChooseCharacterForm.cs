/*
 * Form bound to ChooseCharacterFormContext that reports FormType.ChooseCharacterForm as its type
 * and adds nothing else.
 */
using Assets.ViewModel.Nords.Forms.ChooseHeroForm;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.ChooseHeroForm
{
	public class ChooseCharacterForm : Form<ChooseCharacterFormContext>
	{
		public override FormType Type
		{
			get { return FormType.ChooseCharacterForm; }
		}
	}
}
