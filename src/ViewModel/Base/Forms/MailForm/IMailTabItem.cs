/*
 * A mail tab context that adds ReadAll and UpdateEditMode on top of IContext.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.ViewModel.Base.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Forms.MailForm
{
    public interface IMailTabItem : IContext
    {
        void ReadAll();

        void UpdateEditMode();
    }
}
