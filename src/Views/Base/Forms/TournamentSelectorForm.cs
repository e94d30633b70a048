/*
 * Form view bound to a TournamentSelectorContext; its Type override identifies it as
 * FormType.TournamentSelectorForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.Views.Base.Forms
{
    public class TournamentSelectorForm : Common.Form<TournamentSelectorContext>
    {
        public override FormType Type
        {
            get { return FormType.TournamentSelectorForm; }
        }
    }
}
