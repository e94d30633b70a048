/*
 * Subclass of DialogsMailContext that adds nothing and inherits all its behaviour unchanged.
 */
using Assets.ViewModel.Base.Forms.MailForm;
namespace Assets.ViewModel.Nords.Forms.Mail
{
	public class NordsDialogsMailContext : DialogsMailContext
	{

	}
}
