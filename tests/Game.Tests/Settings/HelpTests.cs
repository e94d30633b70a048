using System;
using System.IO;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Settings;
using Xunit;

namespace Game.Tests.Settings
{
    /// <summary>J67: the help tab shows the forum link its strings give, and a tap opens that page.</summary>
    public class HelpTests
    {
        [Fact]
        public void ForumTapOpensTheLocalizedForumPage()
        {
            Main.Run(() =>
            {
                Main.SignIn(world => world["signIn"]["auto"] = false);
                AppModel.Start();
                try { TapForum(); }
                finally { AppModel.Stop(); }
            });
        }

        private static void TapForum()
        {
            var help = new HelpContext();
            ((IContext)help).Enable();
            // As a bound view does when it opens.
            AppViewModel.RefreshQueue.Refresh();
            Assert.True(help.IsForumEnabled.Value);

            var console = Console.Out;
            var written = new StringWriter();
            Console.SetOut(written);
            try { help.OnForum(); }
            finally { Console.SetOut(console); }
            Assert.Contains("[Application.OpenURL] http://127.0.0.1/forum", written.ToString());
        }
    }
}
