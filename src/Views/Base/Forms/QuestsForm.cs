/*
 * Declares the quests form view, bound to QuestsContext, as FormType.QuestsForm, with container,
 * close button and recommended quest widgets assigned in the inspector.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
	public class QuestsForm : Form<QuestsContext>
    {
		public UIWidget QuestsContainer;
		public UIWidget CloseButton;
		public UIWidget RecommendedQuest;

		public override FormType Type 
		{
			get { return FormType.QuestsForm; }
		}
	}
}
