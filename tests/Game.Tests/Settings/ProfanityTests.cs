using Assets.Model.Base;
using Assets.Model.Base.Common.ProfanityFilter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Settings
{
    /// <summary>
    /// J71: with the word lists AppModel.Init reads from the resources, a rude name is refused and the rude
    /// words of incoming mail are starred out.
    /// </summary>
    public class ProfanityTests
    {
        [Fact]
        public void RudeNameIsRefusedAndRudeMailIsStarredOut()
        {
            Main.Run(() =>
            {
                Assert.False(ProfanityManager.CheckUserName("FuckFace"));
                Assert.True(ProfanityManager.CheckUserName("Commander"));

                Main.SignIn(world => ((JArray)world["user"]["g"]["md"]["m"]).Add(JObject.Parse(
                    "{\"h\":{\"i\":6,\"r\":false,\"v\":0},\"b\":{\"t\":10,\"d\":\"2026-01-01T00:05:00Z\",\"f\":0,\"o\":1001,\"x\":\"You stupid idiot, damn it\"}}")));
                using (var user = AppModel.ReadUser())
                    Assert.Equal("You ****** *****, **** it", user.Messages.Repository.GetMessage(6).Body.Text);
            });
        }
    }
}
