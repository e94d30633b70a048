using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.IntroScreen;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Controls.IntroScene;
using Xunit;

namespace Game.Tests.Login
{
    /// <summary>J02 and J65: the intro's texts and languages, and a change of the game's language.</summary>
    public class LanguageTests
    {
        /// <summary>J02: the intro fills its texts from the string table and the welcome data; it offers the languages that have a table.</summary>
        [Fact]
        public void IntroShowsWelcomeDataInItsTextsAndOffersTheTwoLanguages()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    AppModel.Settings.AuthServer = new AuthServerSettings("http://127.0.0.1:" + port + "/auth.ashx");
                    var done = false;
                    new GetWelcomeScreenDataCmd().IfFinished(c => done = true).Execute();
                    Main.Until(() => done);

                    var intro = new NewIntroSceneContext();
                    ((IContext)intro).Enable();
                    Assert.Equal(AppModel.Settings.WelcomeScreenData.UsersCount + " players are already fighting.", (string)intro.ThirdString);
                    Assert.Equal("New game", (string)intro.NewGameButtonText);

                    // New Game signs in; the intro seen again offers the languages the sign-in leaves enabled.
                    Main.SignInAt(port);
                    intro.OnLanguageClick();
                    Assert.Equal(new[] { Language.English, Language.German }, intro.Languages.Select(l => l.LanguageValue));
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }

        /// <summary>J65: German chosen in the options is kept by the server and the device, and its strings load at the next sign-in.</summary>
        [Fact]
        public void ChosenLanguageStaysAndItsStringsLoadAtTheNextSignIn()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    Main.SignInAt(port);
                    var done = false;
                    new SetUserLocaleCmd(Language.German.ToLocale()).IfFinished(c => done = true).Execute();
                    Main.Until(() => done);
                    // As the options form does on Ok, before it restarts.
                    AppModel.Settings.SaveDeviceLocale(AppModel.Settings.GameServer.Credentials.Locale);

                    Main.SignInAt(port);
                    Assert.Equal("de-DE", AppModel.Settings.GameServer.Credentials.Locale);
                    // The localizer as the start builds it: the device's table, then the static data's.
                    var culture = AppModel.Settings.GetDeviceCulture();
                    var localizer = new NguiLocalizerWrapper { CurrentCulture = culture };
                    localizer.Init(culture.TwoLetterISOLanguageName);
                    Assert.Equal("Optionen", localizer.Localize("forms-settings-optionsTabName"));
                    localizer.AppendStrings(StaticData.Current.ClientLocalization);
                    Assert.Equal("Optionen", localizer.Localize("forms-settings-optionsTabName"));
                });
            }
            finally
            {
                Main.Run(() => AppModel.Settings.SaveDeviceLocale(LanguageHelper.InvariantLocale));
                server.Kill(); server.WaitForExit();
            }
        }
    }
}
