/*
 * Declares the alliance broadcast message form view, bound to AllianceBroadcastMessageContext, as
 * FormType.AllianceBroadcastMessageForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceBroadcastMessageForm : Form<AllianceBroadcastMessageContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceBroadcastMessageForm; }
		}
	}
}
