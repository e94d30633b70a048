using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Json;
using Xunit;

namespace Game.Tests.Mail
{
    /// <summary>
    /// J45: the reports of the user's message data, which read as the other players sent them, marked read or
    /// deleted, reach the server in the next request.
    /// </summary>
    public class ReportTests
    {
        [Fact]
        public void ReadAndDeletedReportsGoOutOnceInTheNextRequest()
        {
            Commands.AtServer(() =>
            {
                // No automatic refresh runs, so the pending read and remove ids are still waiting
                // when the request below is built.
                Main.WithoutAutoRefresh();
                // The stand-in's player has five unread reports, ids 1 to 5.
                using (var user = AppModel.ReadUser())
                {
                    // Ordered before comparing, so the repository's order does not matter.
                    Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, user.Messages.Repository.Messages.Select(m => m.Header.Id).OrderBy(id => id));
                    Assert.DoesNotContain(user.Messages.Repository.Messages, m => m.Header.IsRead);
                    Assert.Equal(new[] { "Outpost sent your troops back.", "Northern Keep sent you resources.", "Your sector beat off Outpost." },
                        new long[] { 1, 2, 5 }.Select(id => AdvisersReportHelper.GetReportText(user.Messages.Repository.GetMessage(id))));
                }

                using (var user = AppModel.EditUser())
                {
                    // Marked read and removed within one edit scope. Both take effect locally at
                    // once, as the next read shows.
                    user.Messages.MarkMessageAsRead(1);
                    user.Messages.RemoveMessage(2);
                }
                using (var user = AppModel.ReadUser())
                {
                    Assert.True(user.Messages.Repository.GetMessage(1).Header.IsRead);
                    Assert.Null(user.Messages.Repository.GetMessage(2));
                }

                var request = new RequestDto();
                // Building a request takes the pending ids: 1 read as "m", 2 removed as "z".
                AppModel.ServerRequestResponse.InitRequestDto(request);
                var json = JsonMain.ToJsonStr(request);
                Assert.Contains("\"m\":[1]", json);
                Assert.Contains("\"z\":[2]", json);

                var next = new RequestDto();
                // A second request carries neither list. Null counts as empty.
                AppModel.ServerRequestResponse.InitRequestDto(next);
                Assert.Empty(next.MessagesMarkAsReadIds ?? Enumerable.Empty<long>());
                Assert.Empty(next.MessagesRemoveIds ?? Enumerable.Empty<long>());
            });
        }
    }
}
