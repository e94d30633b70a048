/*
 * Form bound to NordsAllianceBroadcastMessageContext that reports
 * FormType.AllianceBroadcastMessageForm as its type and adds nothing else.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Forms.AllianceBroadcastMessage;
using Assets.Views.Base;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.Wizard;


namespace Assets.Views.Nords.Forms
{
	internal class NordsAllianceBroadcastMessageForm : Form<NordsAllianceBroadcastMessageContext>
	{
		public override FormType Type
		{
			get { return FormType.AllianceBroadcastMessageForm; }
		}
	}
}
