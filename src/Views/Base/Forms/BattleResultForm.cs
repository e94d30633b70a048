/*
 * Declares the battle result form view, bound to BattleResultContext, as
 * FormType.BattleResultForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BattleResultForm : Form<BattleResultContext>
	{
		public override FormType Type
		{
			get { return FormType.BattleResultForm; }
		}
	}
}
