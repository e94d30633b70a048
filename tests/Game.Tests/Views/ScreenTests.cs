using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// Forms and popups open through AppViewModel.Forms / AppViewModel.Popups from the main scene,
    /// their views bound to a context filled from the signed-in model. The start example runs the whole
    /// start chain against the server stand-in and opens them as the game does.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void FormsAndPopupsOpenWithTheirContextFromTheMainScene()
        {
            var screens = new[] { "FormType.MailForm", "FormType.UnitShopForm", "FormType.BlackMarketForm", "FormType.EmbassyForm", "FormType.CommandCenter", "PopupType.ServerSelectionPopup" };
            var start = Process.Start(new ProcessStartInfo("dotnet",
                Path.Combine(Main.Root, "example/Start/bin/Debug/net10.0/Start.dll") + " --first-launch --new-game --seconds 120 --open " + string.Join(",", screens))
                { RedirectStandardOutput = true });
            var output = start.StandardOutput.ReadToEnd();
            start.WaitForExit();
            foreach (var screen in screens)
                Assert.Matches("\\[Start\\] " + screen + " opened with \\w+Context", output);
        }
    }
}
