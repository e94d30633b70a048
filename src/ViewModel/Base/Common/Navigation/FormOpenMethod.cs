/*
 * How a form is opened: Clean (0), PrevPage or NextPage.
 */
namespace Assets.ViewModel.Base.Common.Navigation 
{
    public enum FormOpenMethod {
        Clean = 0,
        PrevPage,
        NextPage,
    }
}
