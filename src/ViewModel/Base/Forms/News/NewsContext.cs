/*
 * Drives the news form: it shows one global message chosen by the form State, decides whether the
 * next, discuss and go-to buttons are visible, and carries out their actions. Refresh fills the
 * bound properties from CurrentState.Message, then SetGotoButtonData reads the message's
 * ActionOnRead and sets ShowGoto, ButtonText and ButtonGotoColor for its action type. OnGoto later
 * switches on the same action types, so the two switches must stay in step; both throw
 * ArgumentOutOfRangeException for any type they do not list. The alliance id and tournament
 * reference found while setting up the button are kept in fields and used again when it is
 * pressed, so OnGoto relies on Refresh having run first. OnNext reopens this form on the next
 * message in the user's global message list.
 */
using Assets.Model.Base.Gameplay.Quests;
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Base.Forms.UnitShop;
using UnityEngine;
using Ratings = Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.News
{
    public class NewsContext : FormContext<NewsContext.State>
    {
        #region properties

        #region actual

        #region text labels

        public readonly StringProperty Text = new StringProperty();

        #endregion

        #region urls

        #region images

        public readonly StringProperty ImageUrl = new StringProperty();

        #endregion

        #endregion

        #region next btn

        public readonly BoolProperty ShowNext = new BoolProperty();

        #endregion

        #region go to discuss btn

        public readonly BoolProperty ShowDiscuss = new BoolProperty();

        #endregion

        #region btn go to UI screens

        /// <summary>
        /// Visibility of the go-to button, decided from the message's ActionOnRead in
        /// SetGotoButtonData.
        /// </summary>
        public readonly BoolProperty ShowGoto = new BoolProperty();

        public readonly StringProperty ButtonText = new StringProperty();

        #endregion

        #endregion

        public readonly StringProperty Date = new StringProperty();

        public readonly StringProperty NewsTitle = new StringProperty();

        /// <summary>
        /// Holds a ButtonGotoColors value as an int and starts as Blue. Only the bank, black
        /// market, my items and map tower actions change it.
        /// </summary>
        public readonly IntProperty ButtonGotoColor = new IntProperty((int) ButtonGotoColors.Blue);

        #endregion

        /// <summary>
        /// Filled by SetGotoButtonData_OpenTournament with the user's first tournament. OnGoto
        /// hands it to the tournament form when there is at most one tournament.
        /// </summary>
        private UserRef<QuestState> _tournamentRef;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

       

        /// <summary>
        /// Sets only the localized form title; message content is filled in Refresh.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-settings-newsTabName");
        }

        /// <summary>
        /// Written from the user's alliance while the go-to button is prepared; OnGoto opens the
        /// embassy only while it is positive.
        /// </summary>
        private long _allianceId;
        protected override void Refresh(UserReadContext user)
        {
            // Without a message there is nothing to show, so every property keeps its earlier
            // value and no message is marked as read.
            if (CurrentState.Message == null)
            {
                return;
            }
            NewsTitle.Set(CurrentState.Message.Header ?? string.Empty);
            Text.Set(CurrentState.Message.Text ?? string.Empty);
            var imageName = CurrentState.Message.PathToImage;
            // An empty image name is only logged; it is still passed to ImageUrl below.
            if (string.IsNullOrEmpty(imageName))
            {
                Log.Warn("NEWS IMAGE NAME IS EMPTY !");
            }

            ImageUrl.Set(imageName);


            SetGotoButtonData();


            // Next is shown while a message exists after the current index. With three global
            // messages, Index 1 gives 3 > 2 and shows it, while Index 2 gives 3 > 3 and hides it.
            // OnNext depends on this check to stay inside the list.
            ShowNext.Set(user.Messages.GlobalMessages.Count > CurrentState.Index + 1);

            var discuss = CurrentState.Message.Discussion;
            // The !(level < min) test means the level must reach MinUserLevel: level 10 with
            // MinUserLevel 10 shows the button, level 9 hides it. A missing or disabled discussion
            // hides it too.
            ShowDiscuss.Set(discuss != null && discuss.Enabled && !(user.Experience.Level < discuss.MinUserLevel));

            // Marking as read opens an edit context, so it is queued for a later frame instead of
            // running inside this refresh. CurrentState is read when the callback runs, not when
            // it is queued.
            AppViewModel.CallOnNextFrame(() =>
            {
                using (var userCtx = AppModel.EditUser())
                userCtx.Messages.MarkGlobalMessageAsRead(CurrentState.Message.Id);
            });
        }

        private void SetGotoButtonData()
        {
            var action = CurrentState.Message.ActionOnRead;
            if (action == null)
            {
                // A message without an action never offers the go-to button.
                ShowGoto.Set(false);
                return;
            }
            switch (action.Type)
            {
                case ClientActionType.OpenBuilding:
                case ClientActionType.MobileOpenBuilding:

                    // Visibility depends on whether the user's sector holds a building of the type
                    // in ArgInt.
                    SetGotoButtonData_OpenBuilding(action);
                    break;
                case ClientActionType.OpenQuest:
                case ClientActionType.MobileOpenQuest:
                    SetGotoButtonData_OpenQuest(action);
                    break;
                case ClientActionType.OpenUrl:
                    // The URL button appears only when ArgStr holds something to open; OnGoto
                    // passes ArgStr straight to Application.OpenURL.
                    ShowGoto.Set(!string.IsNullOrEmpty(action.ArgStr));
                    ButtonText.SetLocalizedValue("forms-news-gotoUrl");
                    break;
                case ClientActionType.OpenGift:
                    // Gift actions never show the button here, although OnGoto still handles them
                    // by opening the treasure box form.
                    ShowGoto.Set(false);
                    break;
                case ClientActionType.OpenBank:
                case ClientActionType.MobileOpenBank:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBank");
                    ButtonGotoColor.Set((int) ButtonGotoColors.Green);
                    break;
                case ClientActionType.OpenTechnologyTree:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoTechnology");
                    break;
                case ClientActionType.OpenUnitShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoUnitShop");
                    break;
                case ClientActionType.OpenBuildingShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBuildingShop");
                    break;
                case ClientActionType.OpenMap:
                case ClientActionType.MobileOpenMap:
                    SetGotoButtonData_OpenMap(action);
                    break;

                case ClientActionType.MobileOpenBlackMarket:
                {
                        // ArgInt is the tab category that OnGoto casts to Categories, so without
                        // it the button is not offered.
                        var tabIndex = action.ArgInt;
                    if (tabIndex == null)
                    {
                        Log.Error("NO TAB INDEX TO OPEN !");
                        break;
                    }
                        ShowGoto.Set(true);
                        ButtonGotoColor.Set((int)ButtonGotoColors.Green);
                        ButtonText.SetLocalizedValue("forms-news-gotoBlackMarket");
                        break;
                }
                case ClientActionType.MobileOpenMyItems:
                {
                        // Same ArgInt requirement as the black market case, because OnGoto casts
                        // it to Categories for the my items form.
                        var tabIndex = action.ArgInt;
                        if (tabIndex == null)
                        {
                            Log.Error("NO TAB INDEX TO OPEN !");
                            break;
                        }
                        // My items is offered only when the player owns at least one black market
                        // item and has completed the black market fluent quest.
                        bool isPurchased;
                        using (var user = AppModel.ReadUserOrUseCurrent())
                            isPurchased = user.BlackMarket.GetAllItemsCount() > 0 &&
                                          user.Quests.CompletedFluentQuests.Contains(FluentQuestId.BlackMarket);
                        if (!isPurchased)
                        {
                            Log.Warn("YOU CAN'T OPEN 'MY ITEMS' FROM THIS NEWS. YOU HAVE NO BOUGHT ITEMS!");
                            break;
                        }
                        ShowGoto.Set(true);
                        ButtonGotoColor.Set((int)ButtonGotoColors.Green);
                        ButtonText.SetLocalizedValue("forms-news-gotoMyItems");
                        break;
                    }
              
                case ClientActionType.MobileOpenMapTowers:
                    SetGotoButtonData_OpenMapTowers(action);
                    break;
                case ClientActionType.MobileOpenTournament:
                    SetGotoButtonData_OpenTournament();
                    break;
                case ClientActionType.MobileOpenRating:
                    // ArgInt selects the rating kind. A value of 0 means the user's own rating,
                    // which also needs a period in ArgInt2; any other value opens the alliance
                    // ratings list. These checks match what OpenRatingsForm needs.
                    if (action.ArgInt == null)
                    {
                        Log.Error("NO SPECIFICATION OF KIND RATING !");
                        break;
                    }
                    if (action.ArgInt == 0 && action.ArgInt2 == null)
                    {
                        Log.Error("NO PERIOD OF RATINGS !");
                        break;
                    }
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoRating");
                    break;
                case ClientActionType.MobileOpenAlliance:
                    SetGotoButtonData_OpenAlliance();
                    break;
                case ClientActionType.MobileOpenProfile:
                    // ArgInt must be present, and it is passed on to the virtual
                    // OpenUserProfileForm.
                    if (action.ArgInt == null)
                    {
                        Log.Error("NO INDEX OF PROFILE TAB !");
                        break;
                    }
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoProfile");
                    break;
                // Any action type not listed above throws, so a new ClientActionType value needs a
                // case here and in OnGoto.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Caches the alliance id for OnGoto. The field is written only when the user has an
        /// alliance, and a non-positive id hides the button.
        /// </summary>
        protected void SetGotoButtonData_OpenAlliance()
        {
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                if (user.Alliance.HasAlliance) _allianceId = user.Alliance.Id;
            ShowGoto.Set(_allianceId > 0);
            if (ShowGoto.Value) ButtonText.SetLocalizedValue("forms-news-gotoAllianceForm");
        }

        /// <summary>
        /// Stores a reference to the first tournament when the tournament list exists and is not
        /// empty, then shows the button when a reference is held.
        /// </summary>
        protected void SetGotoButtonData_OpenTournament()
        {
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                if (user.GlobalEvents.Tournaments != null)
                {
                    QuestState qState = user.GlobalEvents.Tournaments.FirstOrDefault();
                    if (qState != null) _tournamentRef = new UserRef<QuestState>(user, qState);
                }
            // Showing the button does not fix which form opens: OnGoto still opens the selector
            // instead when there are several tournaments.
            ShowGoto.Set(!_tournamentRef.IsNull);
            if (ShowGoto.Value) ButtonText.SetLocalizedValue("forms-news-gotoTournamentForm");
        }

        /// <summary>
        /// Enabled only when the user has a map position, and this variant also colors the button
        /// purple. The coordinates in the action are not consulted here.
        /// </summary>
        protected void SetGotoButtonData_OpenMapTowers(ClientAction action)
        {
            bool enabled;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                enabled = user.MapPos != null;
            ShowGoto.Set(enabled);
            if (enabled)
            {
                ButtonText.SetLocalizedValue("forms-news-gotoMap");
                ButtonGotoColor.Set((int)ButtonGotoColors.Purple);
            }
        }

        /// <summary>
        /// Enabled only when the user has a map position; the target coordinates come from the
        /// action later in OnOpenMap.
        /// </summary>
        protected void SetGotoButtonData_OpenMap(ClientAction action)
        {
            bool enabled;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                enabled = user.MapPos != null;
            ShowGoto.Set(enabled);
            if (enabled) ButtonText.SetLocalizedValue("forms-news-gotoMap");
        }

        /// <summary>
        /// Shows the button only for a quest the user knows by prototype id and has opened in the
        /// New or InProgress state. The caption is set in either case.
        /// </summary>
        protected void SetGotoButtonData_OpenQuest(ClientAction action)
        {
            if(action.ArgInt == null) return;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                var qState = user.Quests.OpenedStates.FirstOrDefault(qs => qs.PrototypeId == action.ArgInt.Value);
                var quest = user.Quests.GetByPrototype(action.ArgInt.Value);
                ShowGoto.Set(quest != null && qState != null &&
                             (qState.StateId == QuestStateId.New || qState.StateId == QuestStateId.InProgress));
                ButtonText.SetLocalizedValue("forms-news-buttonAction-gotoQuest");
            }
        }

        /// <summary>
        /// Virtual, so a derived context can change how building actions are offered. The button
        /// shows when the sector holds a building of the type in ArgInt.
        /// </summary>
        protected virtual void SetGotoButtonData_OpenBuilding(ClientAction action)
        {
            if (action.ArgInt == null) return;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                ShowGoto.Set(action.ArgInt != null &&
                             user.Sector.GetBuildingByType(action.ArgInt.Value) != null);
            }
            // ShowGoto was just set above, so an empty caption always goes with a hidden button.
            // Otherwise the caption joins the localized open text, a space and the building type's
            // name from static data.
            ButtonText.Set(ShowGoto
                ? Localizer.Instance.Localize("controls-actionPanel-training-open") + ' ' + StaticData.GetObjectType(action.ArgInt.Value).Name
                : string.Empty);
        }

        /// <summary>
        /// Form argument holding the message to show and its position in
        /// user.Messages.GlobalMessages, which OnNext uses to find the following message.
        /// </summary>
        public class State
        {
            public GlobalMessage Message;
            public int Index;
        }

        /// <summary>
        /// Opens the news form again with the message at Index + 1. That index is valid while
        /// ShowNext is true, which Refresh sets only when Index + 1 is inside the list.
        /// </summary>
        public void OnNext()
        {
            using (var user = AppModel.ReadUser())
            {
                var message = user.Messages.GlobalMessages[CurrentState.Index + 1];
                AppViewModel.Forms.Open(FormType.NewsForm,
                    new State {Message = message, Index = CurrentState.Index + 1});
            }
        }

        /// <summary>
        /// Opens the message's own discussion link, or a localized default link when it has none.
        /// Reaching this requires a Discussion, which ShowDiscuss ensures.
        /// </summary>
        public void OnDiscuss()
        {
            var link = CurrentState.Message.Discussion.DiscussionLink;
            if (string.IsNullOrEmpty(link)) Application.OpenURL(Localizer.Instance.Localize("forms-news-discussionLink"));
            else Application.OpenURL(link);
        }

        /// <summary>
        /// Performs the action the go-to button was set up for. It switches on the same action
        /// types as SetGotoButtonData and reads ArgInt, ArgInt2 and ArgStr the same way.
        /// </summary>
        public void OnGoto()
        {
            var action = CurrentState.Message.ActionOnRead;
            if (action == null) return;

            switch (action.Type)
            {
                case ClientActionType.OpenBuilding:
                case ClientActionType.MobileOpenBuilding:
                    OnGoto_OpenBuilding(action);
                    break;
                case ClientActionType.OpenQuest:
                case ClientActionType.MobileOpenQuest:
                    OnGoto_OpenQuest(action);
                    break;
                case ClientActionType.OpenUrl:
                    Application.OpenURL(action.ArgStr);
                    break;
                case ClientActionType.OpenBank:
                case ClientActionType.MobileOpenBank:
                    AppViewModel.Forms.Open(FormType.BankForm);
                    break;
                case ClientActionType.OpenUnitShop:
                    OnGoto_OpenUnitShop(action);
                    break;
                case ClientActionType.OpenBuildingShop:
                    AppViewModel.Forms.Open(FormType.BuildingShopForm);
                    break;
                case ClientActionType.OpenMap:
                case ClientActionType.MobileOpenMap:
                    OnGoto_OpenMap(action);
                    break;
                case ClientActionType.MobileOpenMapTowers:
                    OnGoto_OpenMapTower(action);
                    break;
                case ClientActionType.OpenTechnologyTree:
                    OnGoto_OpenTechnologyTree(action);
                    break;
                case ClientActionType.OpenGift:
                    AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                    break;
                case ClientActionType.MobileOpenBlackMarket:
                    // ArgInt is cast to the Categories tab; SetGotoButtonData shows the button
                    // only when it is present.
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State((Categories)action.ArgInt));
                    break;
                case ClientActionType.MobileOpenMyItems:
                    var myItemsState = new MyItemsBaseContext.State((Categories)action.ArgInt);
                    AppViewModel.Forms.Open(FormType.MyItemsForm, myItemsState);
                    break;
                case ClientActionType.MobileOpenTournament:
                    // A tournament count above one opens the selector; otherwise the stored
                    // tournament reference is passed to the tournament form.
                    int count;
                    using (var userCtx = AppModel.ReadUserOrUseCurrent())
                        count = userCtx.GlobalEvents.Tournaments.Count;

                    // With two tournaments the selector form opens. With one, the tournament form
                    // gets the reference stored during setup.
                    if (count > 1) AppViewModel.Forms.Open(FormType.TournamentSelectorForm);
                    else AppViewModel.Forms.Open(FormType.TournamentForm,
                        new TournamentContext.State {TournamentUserRef = _tournamentRef});
                    break;
                case ClientActionType.MobileOpenRating:
                    OpenRatingsForm(action.ArgInt, action.ArgInt2);
                    break;
                case ClientActionType.MobileOpenAlliance:
                    // Uses the alliance id cached in SetGotoButtonData_OpenAlliance instead of
                    // reading the user again.
                    if (_allianceId > 0) 
                        AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo });
                    break;
                case ClientActionType.MobileOpenProfile:
                    OpenUserProfileForm(action.ArgInt);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does nothing when ArgInt is missing or the user has no building of that type. The gems
        /// lab and industrial radar open their own forms on the tab given by ArgInt2, and open
        /// nothing without it; every other building opens through Forms.OpenBuilding.
        /// </summary>
        private static void OnGoto_OpenBuilding(ClientAction action)
        {
            if (action.ArgInt == null) return;
            SceneObject targetSceneObject;
            using (var user = AppModel.ReadUser())
            {
                targetSceneObject = user.Sector.GetBuildingByType(action.ArgInt.Value);
                if (targetSceneObject == null) return;
            }

            //because Gem form's code is very strange
            if (action.ArgInt == Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdGemsLab)
            {
                if (action.ArgInt2 != null)
                    AppViewModel.Forms.Open(FormType.GemsForm,
                        new GemsFormContext.State {TabToOpen = (GemsFormContext.Tab) action.ArgInt2.Value});
                return;
            }

            //because Radar form's code is very strange
            if (action.ArgInt == Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdIndustrialRadar)
            {
                if (action.ArgInt2 != null)
                    AppViewModel.Forms.Open(FormType.RadarForm,
                        new RadarContext.State {TabToOpen = (RadarContext.Tab) action.ArgInt2.Value});
                return;
            }

            // A fresh read context is opened here because the first one was disposed above, and
            // the building reference is tied to this context's user.
            using (var user = AppModel.ReadUser())
                AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, targetSceneObject));
        }

        /// <summary>
        /// Active treasure quests open the treasure box form; all other quests open the quest info
        /// form with the user's opened state for that prototype.
        /// </summary>
        private static void OnGoto_OpenQuest(ClientAction action)
        {
            if (action.ArgInt == null) return;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                var quest = user.Quests.GetByPrototype(action.ArgInt.Value);
                var questState = user.Quests.OpenedStates.FirstOrDefault(qs => qs.PrototypeId == action.ArgInt.Value);
                // A treasure quest counts as active when its opened state is New or InProgress,
                // the same states that make SetGotoButtonData show the button.
                if (quest.CategoryId == QuestCategoryId.Treasure && questState != null
                                                                 && (questState.StateId == QuestStateId.New || questState.StateId == QuestStateId.InProgress))
                {
                    AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                    return;
                }
                // Reached for every quest that is not an active treasure quest.
                AppViewModel.Forms.Open(FormType.QuestInfoForm,
                    new QuestInfoContext.State(UserRef.Make(user, questState)));
            }
        }
        private static void OnGoto_OpenUnitShop(ClientAction action)
        {
            // Without ArgInt2 the unit shop opens on its default Infantry tab.
            var tab = action.ArgInt2 == null ? UnitShopBaseContext.Tab.Infantry : (UnitShopBaseContext.Tab) action.ArgInt2;
            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
        }

        /// <summary>
        /// Opens the normal map view at the position given in ArgInt and ArgInt2.
        /// </summary>
        private static void OnGoto_OpenMap(ClientAction action)
        {
            OnOpenMap(action, false);
        }

        private static void OnGoto_OpenMapTower(ClientAction action)
        {
            OnOpenMap(action, true);
        }

        /// <summary>
        /// Missing coordinates default to zero, so ArgInt 12 with no ArgInt2 opens the map at
        /// MapPos(12, 0). The map is opened first, then the current form is closed.
        /// </summary>
        private static void OnOpenMap(ClientAction action, bool isTower)
        {
            AppViewModel.MainScene.OpenMap(new MapPos(action.ArgInt ?? 0, action.ArgInt2 ?? 0),
                isTower ? GlobalMapContext.GlobalMapStates.Towers : GlobalMapContext.GlobalMapStates.Normal);
            AppViewModel.Forms.Close();
        }

        /// <summary>
        /// ArgInt only needs to be present. Its value is not used, and the scientific center always
        /// opens on the TechTree tab.
        /// </summary>
        private static void OnGoto_OpenTechnologyTree(ClientAction action)
        {
            if (action.ArgInt != null)
                AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                    new ScientificCenterContext.State {TabToOpen = ScientificCenterContext.Tab.TechTree});
        }

        /// <summary>
        /// Virtual, so derived contexts can act on the profile tab index. This version ignores
        /// argInt and opens the current user's info form.
        /// </summary>
        protected virtual void OpenUserProfileForm(int? argInt)
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);
        }

        /// <summary>
        /// ArgInt 0 opens the current user's own rating for the period in ArgInt2, cast to
        /// RatingPeriod, and opens nothing without a period. Any other value, including null, opens
        /// the ratings form in its alliance ratings view.
        /// </summary>
        private static void OpenRatingsForm(int? argInt, int? argInt2)
        {
            if (argInt == 0 && argInt != null)
            {
                if (argInt2 == null) return;
                AppViewModel.Forms.Open(FormType.OwnRatingForm,
                    new OwnRatingContext.State { UserId = AppModel.UserId, Period = (RatingPeriod)argInt2.Value });
            }
            else 
                AppViewModel.Forms.Open(FormType.RatingsForm,
                    new Ratings.RatingsContext.State { ViewMode = Ratings.RatingsContext.ViewMode.AllincesRatings });
        }

        /// <summary>
        /// Stored as an int in ButtonGotoColor, with values running from Red = 0 to Purple = 3 in
        /// declaration order, so reordering the members changes what the view receives.
        /// </summary>
        public enum ButtonGotoColors
        {
            Red = 0,
            Green,
            Blue,
            Purple
        }
    }
}
