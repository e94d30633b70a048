// The start example, continued: --play, the player's taps in the main scene that reach the scene objects and
// prefab parts of Scenes.cs, each telling on one "[Start] play X: ..." line what came up.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Faq;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Forms;
using KayakoRestApi.Core.Knowledgebase;
using UnityEngine;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// Each play, in order: map (the map button), tutorial (the tutorial's state after the first sign-in),
        /// toast (a crystals-added notification), devtools (six fingers on the screen),
        /// questinfo (the quests button, then the recommended quest's info), emblems (the embassy's create-alliance
        /// tab), facebook (the account confirmation FacebookHelper opens), faq (an FAQ article as an FAQ category
        /// opens it), battle:ID (battle report ID's details and, where they offer it, its replay to its result, then the
        /// battleground's back button).
        /// </summary>
        static void Play(string[] plays)
        {
            // Each play runs on its own: a failure is logged as that play's line and the next play
            // still runs.
            foreach (var play in plays)
            {
                try
                {
                    var line = PlayOne(play);
                    Log("play " + play + ": " + line);
                }
                catch (Exception ex)
                {
                    Log("play " + play + " failed: " + ex);
                }
            }
        }

        static string PlayOne(string play)
        {
            var main = AppViewModel.MainScene.Context;
            string text;
            // The text before the first colon picks the play; only "battle" reads anything after
            // it.
            switch (play.Split(':')[0])
            {
                case "map":
                    AppViewModel.MainScene.OpenMap();
                    // Waits until sectors have arrived and no map command is running, for up to 10
                    // seconds. A timeout does not throw, so the line reports whatever the map
                    // holds by then.
                    Wait(() => main.GlobalMap.Sectors.Count > 0 && !main.GlobalMap.CommandExecuting.Value, 10);
                    return "rect " + main.GlobalMap.CurrentRect.Value.Square() + " cells; sectors " + Ids(main.GlobalMap.Sectors.Contexts.Select(c => c.NoteId))
                        + ", mines " + Ids(main.GlobalMap.Locations.Contexts.Select(c => c.NoteId)) + ", raids " + Ids(main.GlobalMap.Raids.Contexts.Select(c => c.NoteId))
                        + ", towers " + Ids(main.GlobalMap.TowerLocations.Contexts.Select(c => c.NoteId));
                case "tutorial":
                    var wizard = Assets.ViewModel.Base.Controls.Wizard.WizardManager.Wizards.Current;
                    return "initialized " + AppViewModel.Wizard.Initialized + ", wizard " + (wizard == null ? "none" : wizard.GetType().Name);
                case "questinfo":
                    main.Quests.OnQuestsButtonClick();
                    Wait(() => Screen<IForm>("QuestsForm") != null, 5);
                    ((QuestsContext)ContextOf(Screen<IForm>("QuestsForm"))).RecommendedQuest.OnOpenQuestInfo();
                    Wait(() => Screen<IForm>("QuestInfoForm") != null, 5);
                    var form = (QuestInfoForm)Screen<IForm>("QuestInfoForm");
                    var quest = form.Context.CurrentContext.Value;
                    text = "module " + (form.ModuleLoader.Instance == null ? "none" : form.ModuleLoader.Instance.name) + ", " + (quest == null ? "no quest" : quest.GetType().Name + " reward button " + quest.RewardButtonStateIndex.Value);
                    // Each play that opens a screen closes it before returning, so the next play
                    // starts from the main scene.
                    AppViewModel.Forms.CloseSync();
                    Frames(3);
                    return text;
                case "emblems":
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.CreateAlliance });
                    Wait(() => Screen<IForm>("EmbassyForm") != null, 5);
                    Frames(5);
                    var create = (CreateAllianceContext)((EmbassyContext)ContextOf(Screen<IForm>("EmbassyForm"))).Tabs[(int)EmbassyContext.Tab.CreateAlliance];
                    text = "backgrounds " + create.Backgrounds.Count + ", colors " + create.Colors.Count + ", logos " + create.Logos.Count;
                    AppViewModel.Forms.CloseSync();
                    Frames(3);
                    return text;
                case "facebook":
                    AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmAccountPopupContext.State { Type = ConfirmAccountPopupContext.AccountType.Facebook, SocialUserId = "1001" });
                    Wait(() => Screen<IPopup>("ConfirmFacebookAccountPopup") != null, 5);
                    var popup = ContextOf(Screen<IPopup>("ConfirmFacebookAccountPopup")) as ConfirmAccountPopupContext;
                    text = popup == null || popup.PopupState.Value == null ? "did not open" : "opened with " + popup.GetType().Name;
                    AppViewModel.Popups.CloseSync(PopupType.ConfirmFacebookAccountPopup);
                    Frames(3);
                    return text;
                case "faq":
                    AppViewModel.Forms.Open(FormType.FaqArticleForm, new FaqArticleFormContext.State { Article = new KnowledgebaseArticle { Subject = "How to build", ContentsText = "Tap a free lot." } });
                    Wait(() => Screen<IForm>("FaqArticleForm") != null, 5);
                    Frames(3);
                    // The form is looked up again because the wait above may have timed out
                    // without it.
                    var article = Screen<IForm>("FaqArticleForm") == null ? null : (FaqArticleFormContext)ContextOf(Screen<IForm>("FaqArticleForm"));
                    text = article == null ? "did not open" : "opened with \"" + article.ArticleTitle.Value + "\"";
                    AppViewModel.Forms.CloseSync();
                    Frames(3);
                    return text;
                case "toast":
                    // The edit scope ends before the wait, so the toast is looked for only after
                    // the crystals were added.
                    using (var user = AppModel.EditUser())
                    {
                        user.Notifications.GoldMoneyAdded(100);
                    }
                    var toast = UnityEngine.Object.FindObjectOfType<Assets.Views.NGUI.Controls.MainScene.Notification.ActionPanelNotificationView>();
                    Wait(() => toast.Content.activeInHierarchy, 5);
                    return toast.Content.activeInHierarchy ? "shown" : "not shown";
                case "devtools":
                    // Six touches are held until the popup shows or two seconds pass, then
                    // released so later plays see no touches.
                    Host.SetTouchCount(6);
                    Wait(() => Screen<IPopup>("DevelopmentPopup") != null, 2);
                    Host.SetTouchCount(0);
                    text = Screen<IPopup>("DevelopmentPopup") == null ? "did not open" : "opened with " + ContextOf(Screen<IPopup>("DevelopmentPopup")).GetType().Name;
                    AppViewModel.Popups.CloseSync(PopupType.DevelopmentPopup);
                    Frames(3);
                    return text;
                case "battle":
                    // The id follows the colon. A missing or non-numeric id throws, and Play logs
                    // that play as failed.
                    var id = long.Parse(play.Split(':')[1]);
                    // The report's details (the battle result form, as the mail's military tab opens them), then its
                    // show-battle button where the form offers one.
                    AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = id });
                    Wait(() => Screen<IForm>("BattleResultForm") != null, 5);
                    Frames(3);
                    var details = (BattleResultContext)ContextOf(Screen<IForm>("BattleResultForm"));
                    // Without a replay the form is closed here, and the play ends without visiting
                    // the battleground.
                    if (!details.BattleCanBeShown.Value)
                    {
                        AppViewModel.Forms.CloseSync();
                        Frames(3);
                        return "no replay offered";
                    }
                    details.OnShowBattle();
                    Wait(() => AppViewModel.CurrentScene == SceneId.BattleGround && UnityEngine.Object.FindObjectOfType<Assets.Views.Base.Common.Animations.BattleView>() != null, 10);
                    var battle = UnityEngine.Object.FindObjectOfType<Assets.Views.Base.Common.Animations.BattleView>();
                    // The replay to its end: its result header (or the result popup, where the battle brought trophies).
                    var result = battle == null ? null : UnityEngine.Object.FindObjectOfType<Assets.Views.Base.Common.Animations.BattleController>().UiConfig.ResultBig;
                    // Waits up to 30 seconds for the result header or the result popup. With no
                    // result header the wait ends at once.
                    Wait(() => result == null || result.gameObject.activeSelf || Screen<IPopup>("BattlegroundResultPopup") != null, 30);
                    text = "scene " + AppViewModel.CurrentScene + (battle == null ? ", no battle view" : ", battle view for report " + BattleContext.MessageId + ": left " + battle.Context.LeftTotalTroops.Value + " troops, right " + battle.Context.RightTotalTroops.Value);
                    if (battle != null)
                    {
                        text += result.gameObject.activeSelf || Screen<IPopup>("BattlegroundResultPopup") != null
                            ? "; result: left " + battle.Context.LeftAliveTroops.Value + " alive, right " + battle.Context.RightAliveTroops.Value + (battle.Context.IsVictory.Value ? ", victory" : ", defeat")
                            : "; no result";
                        // The battleground's back button.
                        battle.Context.OnBackToMainScene();
                        Wait(() => UnityEngine.Object.FindObjectOfType<Assets.Views.Nords.Controls.MainScene.NordsMainSceneView>() != null, 10);
                        text += "; back: " + (UnityEngine.Object.FindObjectOfType<Assets.Views.Nords.Controls.MainScene.NordsMainSceneView>() == null ? "no main scene" : "main scene");
                    }
                    return text;
                default:
                    throw new ArgumentException(play);
            }
        }

        /// <summary>
        /// For example, ids 3 and 7 give "[3,7]", and no ids give "[]".
        /// </summary>
        static string Ids(System.Collections.Generic.IEnumerable<long> ids)
        {
            return "[" + string.Join(",", ids) + "]";
        }

        /// <summary>
        /// The first active component of type T whose TypeOf name equals the given name, or null
        /// when none is active.
        /// </summary>
        static Component Screen<T>(string type)
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).OfType<Component>().FirstOrDefault(c => c.gameObject.activeInHierarchy && TypeOf(c.GetType()) == type);
        }

        /// <summary>Frames in real time (replies of the server arrive meanwhile) until the condition holds or the seconds pass.</summary>
        static void Wait(Func<bool> condition, float seconds)
        {
            // Real time: every loop advances the host by one frame, then sleeps one frame. A
            // condition that already holds costs no frame, and a timeout returns silently.
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                Host.Step(FrameSeconds);
                Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
            }
        }
    }
}
