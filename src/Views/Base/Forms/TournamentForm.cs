/*
 * Form view bound to a TournamentContext; its Type override identifies it as
 * FormType.TournamentForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.Views.Base.Forms
{
    public class TournamentForm : Common.Form<TournamentContext>
    {
        public override FormType Type
        {
            get { return FormType.TournamentForm; }
        }
    }
}
