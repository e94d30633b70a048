/*
 * Battle result form: a Form bound to NordsBattleResultContext and registered as
 * FormType.BattleResultForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Forms.BattleResultForm;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.BattleResult
{
	internal class NordsBattleResultForm : Form<NordsBattleResultContext>

	{
		public override FormType Type
		{
			get { return FormType.BattleResultForm; }
		}
	}
}
