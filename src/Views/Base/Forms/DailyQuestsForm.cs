/*
 * Declares the daily quests form view, bound to DailyQuestsContext, as FormType.DailyQuestsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class DailyQuestsForm : Form<DailyQuestsContext>
	{
		public override FormType Type 
		{
			get { return FormType.DailyQuestsForm; }
		}
	}
}
