using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.MailDialog;

namespace Assets.ViewModel.Nords.Forms.MailDialog
{
    /// <summary>
    ///     Класс, отвечающий за прочтение сообщений.
    /// </summary>
    public class NordsMailDialogContext : MailDialogContext
    {
        #region Protected

        /// <summary>
        ///     Стандартный способ загрузки сообщений.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void LoadMessages(UserReadContext user)
        {
            // Every message is wrapped in NordsMessageListItemContext, which fills in the time,
            // text, ownership and alliance data.
            DialogMessages
                .GetSetter(GetMessages(user))
               .Set<NordsMessageListItemContext>();
        }

        #endregion
    }
}
