using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Views.Base.Common.Animations;
using Json;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// The scene objects and prefab parts the jobs need, from the whole start (first launch, New Game,
    /// sign-in against the server stand-in): the toast (J69), the developer popup's opener (J72), the map (J29), the quest info form (J56), the
    /// emblem lists (J37), the Facebook confirmation (J07), the FAQ article (J62) and the battle scene (J35).
    /// </summary>
    public class SceneObjectTests
    {
        [Fact]
        public void TheStartsScenesAndPrefabsHoldWhatTheJobsNeed()
        {
            string output, calls;
            var server = Main.StartServer(out var port);
            try
            {
                // The client's resources, with the build settings pointing at this server.
                var resources = Path.Combine(Path.GetTempPath(), "scene-tests-" + port);
                foreach (var file in Directory.GetFiles(Path.Combine(Main.Root, "src/Resources"), "*", SearchOption.AllDirectories))
                {
                    var copy = Path.Combine(resources, Path.GetRelativePath(Path.Combine(Main.Root, "src/Resources"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.WriteAllText(copy, File.ReadAllText(file).Replace("127.0.0.1:5080", "127.0.0.1:" + port));
                }
                // --seconds bounds the way to the main scene, as a slow first run takes it; the plays have their own waits.
                var info = new ProcessStartInfo("dotnet", Path.Combine(Main.Root, "example/Start/bin/Debug/net10.0/Start.dll")
                    + " --first-launch --new-game --no-server --seconds 300 --play toast,devtools,map,questinfo,emblems,facebook,faq,battle:1,battle:5")
                    { RedirectStandardOutput = true };
                info.Environment["UNITY_RESOURCES"] = resources;
                var start = Process.Start(info);
                output = start.StandardOutput.ReadToEnd();
                start.WaitForExit();
            }
            finally
            {
                server.Kill();
                calls = server.StandardOutput.ReadToEnd();
            }

            // A model notification shows in the main scene's toast view; six fingers open the developer popup.
            Assert.Contains("[Start] play toast: shown", output);
            Assert.Contains("[Start] play devtools: opened with DevelopmentPopupContext", output);
            // The map sends GetMap on its first open and shows the neighbour, the mine and the raid around the player.
            Assert.Contains("GetMap", calls);
            Assert.Matches(@"\[Start\] play map: rect [1-9]\d* cells; sectors \[[^\]]*2001[^\]]*\], mines \[[^\]]*3001[^\]]*\], raids \[\d", output);
            // The quest info form loads its quest type's module and shows the quest with its reward button.
            Assert.Matches(@"\[Start\] play questinfo: module \w+QuestInfo\(Clone\), \w+QuestContext reward button \d", output);
            Assert.Matches(@"\[Start\] play emblems: backgrounds [1-9]\d*, colors [1-9]\d*, logos [1-9]\d*", output);
            Assert.Contains("[Start] play facebook: opened with ConfirmAccountPopupContext", output);
            Assert.Contains("[Start] play faq: opened with \"How to build\"", output);
            // A caravan's report offers no replay. A battle's replay switches to scene 3, whose battle view reads the report and
            // plays it to its end and its result (telling the server of its opening and finish); its back button returns to
            // the main scene.
            Assert.Contains("[Start] play battle:1: no replay offered", output);
            Assert.Matches(@"\[Start\] play battle:5: scene BattleGround, battle view for report 5: left [1-9]\d* troops, right (\d+|\?\?); result: left \d+ alive, right (\d+|\?\?), (victory|defeat); back: main scene", output);
            Assert.Contains("ProcessBattleReportOpening", calls);
            Assert.Contains("ProcessBattleReportFinish", calls);
        }

        /// <summary>J35: the replay of a battle at a location another player holds shows that player's hero on the right.</summary>
        [Fact]
        public void BattleAtAnOccupiedLocationShowsTheOccupantsHero()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                // Outpost's hero is the elf commander (type 3).
                AppModel.UserNotes.Update(JsonMain.FromJsonStr<UserNote>("{\"i\":2001,\"g\":0,\"rt\":3}"));
                var battle = new GameObject("battle");
                var controller = battle.AddComponent<BattleController>();
                controller.BattleView = battle.AddComponent<BattleView>();
                controller.BattleView.Context.RightNote = new AdvisersReportHelper.Notes { LocationNote = new LocationNote { OccupantUserId = 2001 } };
                controller.HeroesController = battle.AddComponent<BattleHeroesController>();
                controller.HeroesController.RequiredPrefabs = new List<string>();
                controller.HeroesController.RaidsHeroes = new List<BattleHeroesController.RaidsHeroParameters>();
                controller.HeroesController.UserHeroes = new List<BattleHeroesController.UserHeroParameters>
                    { new BattleHeroesController.UserHeroParameters { UserRace = Race.Elf, UserGender = Gender.Female, PrefabName = "elf" } };
                typeof(BattleController).GetMethod("InitHeroes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
                Assert.Equal(new[] { "elf" }, controller.HeroesController.RequiredPrefabs);
                UnityEngine.Object.DestroyImmediate(battle);
            });
        }
    }
}
