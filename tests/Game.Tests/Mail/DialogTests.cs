using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.Model.Base.Gameplay.Users;
using Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Mail
{
    /// <summary>J46: a private message sent from the dialog form comes back in the conversation (issue 14).</summary>
    public class DialogTests
    {
        /// <summary>The dialog form, its list loaded as Refresh does.</summary>
        private class Dialog : MailDialogContext { public void Load() { using (var u = AppModel.ReadUser()) LoadMessages(u); } }

        [Fact]
        public void MessageSentFromTheDialogStandsInTheConversation()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    var result = Main.SignInAt(port).Response.Dto.SignInResult;

                    // The other player, known by a note as the form's player card needs.
                    var other = JObject.Parse(JsonMain.ToJsonStr(result.User));
                    other["i"] = 2002;
                    AppModel.UserNotes.Update(new UserNote(JsonMain.FromJsonStr<User>(other.ToString()), 1));
                    var dialog = new Dialog { CurrentState = new MailDialogContext.State { UserId = 2002 } };
                    dialog.TargetUser.Set(2002L);
                    dialog.TextMessageToSend.Set("  Hello neighbour  ");
                    dialog.SendMessegeToTargetUser();
                    Main.Until(() => (string)dialog.TextMessageToSend == string.Empty);

                    dialog.Load();
                    Assert.Equal(new[] { "Hello neighbour" }, dialog.DialogMessages.List.Select(m => (string)m.MessageText));
                    using (var user = AppModel.ReadUser())
                        Assert.Equal(1001, user.Messages.Repository.GetDialog(2002).Messages.Single().Body.UserIdFrom);
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }
    }
}
