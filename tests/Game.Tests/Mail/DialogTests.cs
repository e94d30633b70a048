using System.Linq;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy.Members;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.Views.Base.Forms;
using Xunit;

namespace Game.Tests.Mail
{
    /// <summary>J46: a private message sent from the dialog form comes back in the conversation.</summary>
    public class DialogTests
    {
        /// <summary>"Write" on a member of the player's alliance (J39) opens the dialog form with him, where the message is sent.</summary>
        [Fact]
        public void MessageSentFromTheDialogStandsInTheConversation()
        {
            Commands.AtServer(() => Screens.InMainScene(() =>
            {
                var member = new AllianceMembersListItemContext();
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance && AppModel.UserNotes[1002] != null; });
                using (var user = AppModel.ReadUser())
                    member.Set(user, user.Alliance.Membership.Members.Single(m => m.UserId == 1002), user.Alliance.Id);
                member.OnSendMessage();
                var dialog = Screens.Opened<MailDialogContext>();
                Assert.Equal(1002, dialog.TargetUser.UserId);

                dialog.TextMessageToSend.Set("  Hello neighbour  ");
                dialog.SendMessegeToTargetUser();
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && dialog.DialogMessages.List.Count > 0);
                Assert.Equal(new[] { "Hello neighbour" }, dialog.DialogMessages.List.Select(m => (string)m.MessageText));
                using (var user = AppModel.ReadUser())
                    Assert.Equal(1001, user.Messages.Repository.GetDialog(1002).Messages.Single().Body.UserIdFrom);
            }, typeof(MailDialogForm)));
        }
    }
}
