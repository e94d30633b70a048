using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.ViewModel.Nords.Forms.Mail
{
    /// <summary>
    ///     Класс, отвечающий за сообщения посла.
    /// </summary>
    public class NordsSocialMailContext : SocialMailContext
    {
        /// <summary>
        ///     Конструктор без параметров.
        /// </summary>
        public NordsSocialMailContext()
        {
        }

        /// <summary>
        ///     Метод, загружающий сообщения посла.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void SetReports(Model.Base.Gameplay.UserReadContext user)
        {
            // The dropdown index is cast straight to SocialReportsTypes, so the filter order must
            // match that enum.
            Reports.Set(MailHelper.GetSocialReports(user, 
                                                 (MailHelper.SocialReportsTypes) DropDown.Index,
                                                 Localizer.Instance.Localize("controls-textColorCode-timeColor")));
        }
    }
}
