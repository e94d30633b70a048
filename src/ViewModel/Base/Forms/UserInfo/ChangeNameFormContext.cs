/*
 * Puts a ChangeNameContext inside a form: it sets the localized form title and switches the child
 * to form mode, so messages open as dialogs and success closes the form.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    [Serializable]
    public class ChangeNameFormContext : FormContext
    {
        public readonly ChangeNameContext ChangeName = new ChangeNameContext();

        public ChangeNameFormContext()
        {
        }

        protected override void Initialize([NotNull] UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-changeName-title");
            ChangeName.Set(true);
        }
    }
}
