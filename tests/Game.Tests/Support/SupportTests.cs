/*
 * Writes a support store of a desk file and an FAQ file, then drives the program's shared
 * KayakoSupportManager against it. The steps run in order: Init, then LoadFaq; InitConversion
 * before CreateTicket; and Reset with a fresh InitConversion to read the ticket back. Each
 * asynchronous step is awaited by polling with Main.Until before its result is checked.
 */
using System.IO;
using System.Linq;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Xunit;

namespace Game.Tests.Support
{
    /// <summary>
    /// J62 and J63 through the program's KayakoSupportManager over a support store the test writes.
    /// </summary>
    public class SupportTests
    {
        [Fact]
        public void FaqListsTheStoreAndANewTicketIsStoredAndListed()
        {
            Main.Run(() =>
            {
                // Ticket type 1 declared here is the type id that CreateTicket passes below.
                File.WriteAllText(Path.Combine(Main.SupportStore, "desk.json"),
                    "{\"DepartmentId\":1,\"TicketTypes\":[{\"Id\":1,\"Title\":\"Bug\"}]}");
                // Category 1, with parent 0, is the root; categories 2 and 3 hang under it, and
                // the only article belongs to 2, so 3 stays empty.
                File.WriteAllText(Path.Combine(Main.SupportStore, "faq.json"),
                    "{\"Categories\":[{\"Id\":1,\"Title\":\"Game\",\"ParentKnowledgebaseCategoryId\":0}," +
                    "{\"Id\":2,\"Title\":\"Army\",\"ParentKnowledgebaseCategoryId\":1},{\"Id\":3,\"Title\":\"Map\",\"ParentKnowledgebaseCategoryId\":1}]," +
                    "\"Articles\":[{\"Subject\":\"Troops\",\"ContentsText\":\"Train them.\",\"Categories\":[2]}]}");
                var support = AppViewModel.KayakoSupport;
                support.Init();

                support.LoadFaq("en");
                Main.Until(() => support.Faq != null);
                Assert.Equal("Game", support.Faq.Title);
                var categories = support.GetFaqCategoriesForParentCategory(support.Faq);
                Assert.Equal(new[] { "Army", "Map" }, categories.Select(c => c.Title));
                Assert.Equal("Troops", support.GetFaqArticlesForCategory(categories[0]).Single().Subject);
                Assert.Empty(support.GetFaqArticlesForCategory(categories[1]));

                support.InitConversion(null);
                Main.Until(() => support.IsInited);
                support.CreateTicket("Lost troops", "My troops are gone.", 1);
                Main.Until(() => support.Tickets != null && support.Tickets.Count == 1);

                // A new session lists the ticket from the store.
                support.Reset();
                support.InitConversion(null);
                Main.Until(() => support.IsInited);
                // Single also fails if the ticket was listed twice after the reset.
                Assert.Equal("Lost troops", support.Tickets.Single().Subject);
            });
        }
    }
}
