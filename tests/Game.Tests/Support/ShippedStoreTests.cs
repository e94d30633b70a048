using System.IO;
using System.Linq;
using Assets.Dependencies.Build;
using Assets.Dependencies.Kayako;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Support
{
    /// <summary>
    /// J62 and J63 against the support store the build ships: BuildSettings.json's KayakoUrl names it, its FAQ
    /// and ticket types load, and a ticket goes under the player's data folder, not into the shipped folder.
    /// </summary>
    public class ShippedStoreTests
    {
        [Fact]
        public void ShippedStoreGivesFaqAndTicketTypesAndKeepsTicketsInThePlayersData()
        {
            Main.Run(() =>
            {
                var shipped = (string)JObject.Parse(File.ReadAllText(Path.Combine(Main.Root, "src/Resources/Config/BuildSettings.json")))["_configs"][0]["KayakoUrl"];
                var tests = BuildSettings.CurrentConfig.KayakoUrl;
                BuildSettings.CurrentConfig.KayakoUrl = shipped;
                var support = new KayakoSupportManager();
                BuildSettings.CurrentConfig.KayakoUrl = tests;
                support.Init();

                support.LoadFaq("en");
                Main.Until(() => support.Faq != null);
                Assert.NotEmpty(support.GetFaqCategoriesForParentCategory(support.Faq).SelectMany(support.GetFaqArticlesForCategory));

                support.InitConversion(null);
                Main.Until(() => support.IsInited);
                Assert.NotEmpty(support.TicketTypes);
                support.CreateTicket("Shipped store", "Where does this go?", support.TicketTypes[0].Id);
                Main.Until(() => support.Tickets != null && support.Tickets.Any(t => t.Subject == "Shipped store"));
                Assert.Contains("Shipped store", File.ReadAllText(Path.Combine(Application.persistentDataPath, "support", "tickets.json")));
                Assert.False(File.Exists(Path.Combine(UnityEngine.Resources.RootPath, shipped, "tickets.json")));
            });
        }
    }
}
