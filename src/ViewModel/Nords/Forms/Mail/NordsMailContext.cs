/*
 * Nords mail form, which supplies four tabs. The dialogs tab carries an action that tries to
 * complete the open-mail client quest, and the military, social and scientific report tabs are
 * built on the Nords contexts.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.ViewModel.Nords.Forms.Mail
{
    public class NordsMailContext : MailBaseContext
    {
        public NordsMailContext()
        {
        }

        protected override TabItem GetMailTab()
        {
            // The lambda is the action handed to the tab item; it opens its own user read and
            // disposes it when done.
            return new TabItem(new DialogsMailContext(),
                () =>
                {
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        // Passes the OpenMail completion code and the value 5 to TryComplete.
                        QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenMail, 5);
                    }
                });
        }

        protected override TabItem GetMilitaryReportsTab()
        {
            return new TabItem(new NordsMilitaryMailContext());
        }

        protected override TabItem GetSocialReportsTab()
        {
            return new TabItem(new NordsSocialMailContext());
        }

        protected override TabItem GetScientificReportsTab()
        {
            return new TabItem(new NordsScientificMailContext());
        }
    }
}
