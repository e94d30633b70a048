namespace Assets.Views.Base.Common.Binding.Commands
{
    /// <summary>
    /// What a wizard popup action element does; stored as an int.
    /// </summary>
    public enum WizardPopupActionTypes
    {
        OpenForm,
        CloseForm,
        OpenPopup,
        ClosePopup,
        CloseAllPopups
    }
}
