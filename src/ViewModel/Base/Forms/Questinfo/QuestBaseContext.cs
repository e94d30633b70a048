/*
 * Backs a quest details form: it holds bindable text, flag and number properties for the view,
 * fills them from a quest and the user's state for it, and decides what the form's go-to button
 * does. A caller first stores the quest and its state reference through one of the BaseSet
 * overloads. Refresh then reads the state and sets texts, steps, rewards and the quest target
 * type, and its last step, SetTransferAction, picks a click action from that target type. While a
 * deadline is still ahead, Subscribe also enables normalized-time updates, so RefreshOnNormalized
 * keeps the countdown current until it runs out. Button handlers run the stored action, send a
 * close-quest command, or close or step back through forms.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Base.Forms.Virality;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class QuestBaseContext : Common.Contextes.RefreshableContext
    {
        #region Fields

        public readonly StringProperty Avatar = new StringProperty();
        public readonly StringProperty AnimationPrefabPath = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty IntroText = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty Steps = new StringProperty();
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty GoToButtonText = new StringProperty();
       

        public readonly BoolProperty ShowTime = new BoolProperty();
        public readonly BoolProperty ShowDescriptionText = new BoolProperty();
        public readonly BoolProperty ShowSteps = new BoolProperty();
        public readonly BoolProperty ShowRewards = new BoolProperty();
        public readonly BoolProperty ShowQuestActions = new BoolProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty Completed = new BoolProperty();
       
        
        public readonly IntProperty RewardButtonStateIndex = new IntProperty();
        public readonly IntProperty AvatarId = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        /// <summary>
        /// Holds a QuestsUtils.QuestTargetType value cast to int. SetTransferAction casts it back,
        /// so it must be set first; Refresh sets it just before calling SetTransferAction.
        /// </summary>
        public readonly IntProperty QuestTargetType = new IntProperty();
       
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();

        public readonly Collection<TrophyItemRegularContext> QuestReward = new Collection<TrophyItemRegularContext>();

        /// <summary>
        /// Set only through BaseSet; every refresh and action reads it.
        /// </summary>
        private Quest _quest;
        /// <summary>
        /// Reference to the user's quest state, resolved against a read context each time it is
        /// needed rather than cached.
        /// </summary>
        private UserRef<QuestState> _state;
        /// <summary>
        /// Stays null when the achievement overload of BaseSet is used, which is why Refresh checks
        /// it before use.
        /// </summary>
        private SceneObjectType _sceneObjectType;
        private bool _questIsAhievement;
        /// <summary>
        /// Copied from the quest state on each Refresh. OpenRequiredBuilding and OnInitQuest read
        /// it, so they see the value from the last refresh.
        /// </summary>
        private int _prototypeId;
        
        #endregion

        #region Properties

        public Quest CurrentQuest
        {
            get { return _quest; }
        }
        
        public UserRef<QuestState> CurrentQuestState
        {
            get { return _state; }
        }

        public bool QuestIsAchievement
        {
            get { return _questIsAhievement; }
        }

        #endregion

        #region Base call backs

        /// <summary>
        /// Always listens for quest state changes. Normalized-time ticks are enabled only while the
        /// deadline is in the future: a deadline five minutes ahead turns on the countdown, and one
        /// already passed does not.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            QuestState questState = _state.Get(user);
            Subscriber.Enable(user.Quests.StatesChanged);
            if (questState.TimeDeadline != null && questState.TimeDeadline > user.Normalization.Time)
                Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Recomputes the time left on each tick. Once it is null or no longer positive, the timer
        /// is hidden and the tick subscription is dropped, so the countdown stops itself.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            TimeSpan? leftTime = user.Quests.LeftTimeToDeadLine(_state.Get(user));

            if (leftTime != null && leftTime.Value.TotalSeconds > 0)
                Time.Set(leftTime.Value.GetDateTimeString(DateFormatModes.Full,false,false,false,false));
            else
            {
                ShowTime.Set(false);
                Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// Achievement overload: sets no scene object type and no texture. SetAchievementTexture
        /// sets the avatar separately.
        /// </summary>
        public void BaseSet(UserRef<QuestState> state, Quest quest, bool isAchievement)
        {
            _state = state;
            _quest = quest;
            _questIsAhievement = isAchievement;
        }

        /// <summary>
        /// Resolves the type from static data by id, then takes the avatar id and object type from
        /// it.
        /// </summary>
        public void BaseSet(int sotId, UserRef<QuestState> state, Quest quest)
        {
            _state = state;
            _quest = quest;
            _sceneObjectType = StaticData.GetObjectType(sotId);
            SetTexture(_sceneObjectType);
        }

        /// <summary>
        /// Takes the texture from the live object, so a building gets the frame for its current
        /// level, and the type from static data by the object's type id.
        /// </summary>
        protected void BaseSet(SceneObject obj, UserRef<QuestState> state, Quest quest)
        {
            _state = state;
            _quest = quest;
            SetTexture(obj);
            _sceneObjectType = StaticData.GetObjectType(obj.TypeId);
        }

        /// <summary>
        /// Order matters: texts and steps come first, then rewards, the go-to text, the icon and
        /// the target type, and SetTransferAction runs last because it reads the target type set
        /// just before it.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            QuestState questState = _state.Get(user);
            var completed = questState.StateId == QuestStateId.Completed;

            _prototypeId = questState.PrototypeId;

            // Time
            ShowTime.Set(questState.TimeDeadline != null && questState.TimeDeadline > user.Normalization.Time);
           
            // Description
            Text.Set(!string.IsNullOrEmpty(_quest.Text) && !completed ? QuestsHelper.GetQuestTitle(_quest, questState, _sceneObjectType) + "." : string.Empty);
            // Text and IntroText are blanked once the quest is completed.
            IntroText.Set(!string.IsNullOrEmpty(_quest.IntroText) && !completed ? _quest.IntroText : string.Empty);

            // DescriptionText ignores completion and prefers the intro text. With an empty intro
            // and a main text present, it shows the main text and ShowDescriptionText becomes
            // true.
            DescriptionText.Set(!string.IsNullOrEmpty(_quest.IntroText) ? _quest.IntroText : _quest.Text);
            ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText.Value));

            //Quest Attributes.
            if (_sceneObjectType != null)
                TypeId.Set(_sceneObjectType.Id);

            // Steps
            if (questState.StateId == QuestStateId.Completed)
                Steps.Set(string.Empty);
            else
                SetQuestSteps(user);

            // Rewards come from the state's bonuses when present, else from the quest's.
            CheckBonusesSource(user);
            // Resets the shared marker here; SetTransferAction sets it to this quest's prototype
            // later in the same Refresh. The recommended building id falls back to -1 when there
            // is no scene object type.
            QuestsUtils.LastInitedQuestPrototype = -1;
            QuestsUtils.RecommendedQuestBuildingTypeId = _sceneObjectType?.Id ?? -1;

            GoToButtonText.Set(QuestsUtils.SetGoToText(user, _questIsAhievement, CurrentQuestState, _sceneObjectType));
            IconIndex.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, CurrentQuest, questState));

            QuestTargetType.Set((int)QuestsUtils.GetQuestTarget(user, QuestIsAchievement, CurrentQuestState, _sceneObjectType));
            SetTransferAction();
        }

        /// <summary>
        /// When the steps text is empty, only ShowSteps goes false and Steps keeps its old value,
        /// hidden by the flag.
        /// </summary>
        protected virtual void SetQuestSteps(UserReadContext user)
        {
            string steps = QuestsHelper.GetQuestSteps(CurrentQuest);
            bool showSteps = !string.IsNullOrEmpty(steps);
            ShowSteps.Set(showSteps);
            if (showSteps)
                Steps.Set(steps);
        }

        /// <summary>
        /// New and in-progress quests show their actions. A completed quest hides the timer,
        /// actions and steps. Any other state id, or a null state, leaves the flags as they are.
        /// </summary>
        protected virtual void CheckForComplition(UserReadContext user, QuestState questState)
        {
            if (questState == null)
                return;

            switch (questState.StateId)
            {
                case QuestStateId.New:
                case QuestStateId.InProgress:
                    Completed.Set(false);
                    ShowQuestActions.Set(true);
                    break;

                case QuestStateId.Completed:
                    ShowTime.Set(false);
                    ShowQuestActions.Set(false);
                    ShowSteps.Set(false);
                    break;
            }
        }

        
        /// <summary>
        /// A building gets its level frame and an animation folder built from its type id.
        /// Technologies and troops get an avatar id and type. Other kinds of object change nothing.
        /// </summary>
        void SetTexture(SceneObject obj)
        {
            if (obj == null)
                return;

            if (obj.IsBuilding)
            {
                Avatar.Set(obj.Type.GraphicsInfo.GetLevelInfo(obj.Level).FrameName);
                AnimationPrefabPath.Set("Animation/Sector/b_" + obj.TypeId + "/");
            }
            else if (obj.IsTechnology || obj.IsTroops)
            {
                AvatarId.Set(obj.TypeId);
                ObjectType.Set(obj.Type);
            }
        }

        void SetTexture(SceneObjectType sot)
        {
            AvatarId.Set(sot.Id);
            ObjectType.Set(sot);
        }

        public void SetAchievementTexture(QuestState questState)
        {
            AvatarId.Set(QuestsHelper.GetAchievementQuestTexture(questState));
        }

        /// <summary>
        /// The state's own bonuses take precedence. If both sources are null, QuestReward and
        /// ShowRewards keep whatever they held before.
        /// </summary>
        void CheckBonusesSource(UserReadContext user)
        {
            QuestState state = _state.Get(user);
            if (state.Bonuses != null)
                SetReward(user, state.Bonuses);
            else if (_quest.Bonuses != null)
                SetReward(user, _quest.Bonuses);
        }

        /// <summary>
        /// ShowRewards follows the resulting item count, so an empty bonus set hides the reward
        /// block.
        /// </summary>
        void SetReward(UserReadContext user, QuestBonuses bonuses)
        {
            QuestReward.Set(user,TrophiesHelper.GetTrophyItemContexts(user, bonuses));
            ShowRewards.Set(QuestReward.Count != 0);
        }

        #endregion

        #region Quest actions

        /// <summary>
        /// Each pair of troop groups maps to one shop tab, for example Armoured2 to the Armoured
        /// tab. An unmatched group keeps the Infantry default, and a missing type or troops info
        /// opens nothing.
        /// </summary>
        static void OnOpenUnitShop(SceneObjectType sot)
        {
            if (sot == null || sot.TroopsInfo == null)
                return;

            UnitShopBaseContext.Tab tab = UnitShopBaseContext.Tab.Infantry;
            switch (sot.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    tab = UnitShopBaseContext.Tab.Infantry;
                    break;

                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    tab = UnitShopBaseContext.Tab.Aerospace;
                    break;

                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    tab = UnitShopBaseContext.Tab.Armoured;
                    break;

                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    tab = UnitShopBaseContext.Tab.Artillery;
                    break;
            }

            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
        }

        #endregion

        #region Transfer Action

        /// <summary>
        /// Replaced on every SetTransferAction call. It stays null before the first call, and also
        /// when the target type matches no case, so the click then does nothing.
        /// </summary>
        private Action _transferAction;
        protected UserRef<SceneObject> RequiredObjRef;
        protected SceneObject RequiredObj;

        public void OnTransferClick()
        {
            if (_transferAction != null)
                _transferAction();
        }

        /// <summary>
        /// Reads the state once into a local. The SimpleTroop action and the RadarRaidLocations
        /// choice use that snapshot from set time, while the Technology action reads the state
        /// again when clicked.
        /// </summary>
        public void SetTransferAction()
        {
            UserRef<QuestState> stateProperty = CurrentQuestState;
            if (stateProperty.IsNull)
                return;

            QuestState state;
            using (var user = Assets.Model.Base.AppModel.ReadUser())
            {
                state = CurrentQuestState.Get(user);
            }

            QuestsUtils.LastInitedQuestPrototype = _quest.PrototypeId;
          
            switch ((QuestsUtils.QuestTargetType)QuestTargetType.Value)
            {
                case QuestsUtils.QuestTargetType.Building:
                    _transferAction = OpenRequiredBuilding;
                    break;

                case QuestsUtils.QuestTargetType.Technology:
                    // Reads the first completion when clicked. A technology completion supplies
                    // the level and type id. A drawing-or-technology completion gives level 1 and
                    // the type id DrawingId minus 100, so drawing 1158 yields 1058. Level 1 with
                    // one of the five listed ids only closes the form; anything else opens the
                    // technology info. QuestTechTypeId is static and not cleared here, so when
                    // neither branch sets it, the check uses the earlier value.
                    _transferAction = (() =>
                    {
                        int level = -1;
                        QuestState st;
                        using (var user = Assets.Model.Base.AppModel.ReadUser())
                        {
                            st = _state.Get(user);
                            if (st != null && st.Completions != null)
                            {
                                if (st.Completions[0].ByTechnology != null)
                                {
                                    level = st.Completions[0].ByTechnology.Level;
                                    QuestsUtils.QuestTechTypeId = st.Completions[0].ByTechnology.SotId;
                                }
                                else if (st.Completions[0].ByDrawingOrTechnology != null)
                                {
                                    level = 1;
                                    QuestsUtils.QuestTechTypeId = (st.Completions[0].ByDrawingOrTechnology.DrawingId - 100);
                                }
                            }
                        }

                        if (QuestsUtils.QuestTechTypeId.HasValue &&
                            level == 1 &&
                            (QuestsUtils.QuestTechTypeId.Value == 1058 ||
                             QuestsUtils.QuestTechTypeId.Value == 1059 ||
                             QuestsUtils.QuestTechTypeId.Value == 1052 ||
                             QuestsUtils.QuestTechTypeId.Value == 1076 ||
                             QuestsUtils.QuestTechTypeId.Value == 1072))
                        {
                            AppViewModel.Forms.Close();
                        }
                        else
                            OpenRequiredTechnology();
                    });

                    break;

                case QuestsUtils.QuestTargetType.SimpleTroop:
                    // Closes the form when exactly one troop of type 1 or 2 is required, or for
                    // type 13 at any count. Otherwise it opens the unit shop, for example type 2
                    // with 5 required.
                    _transferAction = (() =>
                    {
                        if (state != null)
                        {
                            int troopesTypeId = (int) state.Completions[0].ByTroops.TroopsTypeId;
                            long countRequired = state.Completions[0].ByTroops.CountRequired;
                            if (((countRequired == 1) && ((troopesTypeId == 1) || (troopesTypeId == 2))) || (troopesTypeId == 13))
                            {
                                AppViewModel.Forms.Close();
                            }
                            else
                            {
                                OnOpenUnitShop(_sceneObjectType);
                            }
                        }
                    });
                    break;

                case QuestsUtils.QuestTargetType.BunkerSendTroops:
                    // Both bunker targets move the view to the same bunker building.
                    _transferAction = (() => MoveTotargetBuilding(BuildingTypeId.BuildingIdBunker));
                    break;

                case QuestsUtils.QuestTargetType.UpgradeKeep:
                    _transferAction = (() => MoveTotargetBuilding(BuildingTypeId.BuildingIdCommandCenter));
                    break;

                case QuestsUtils.QuestTargetType.BunkerUpgrade:
                    _transferAction = (() => MoveTotargetBuilding(BuildingTypeId.BuildingIdBunker));
                    break;

                case QuestsUtils.QuestTargetType.RadarMines:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.Locations }));
                    break;

                case QuestsUtils.QuestTargetType.RadarRaidLocations:
                    // The mail-or-radar choice is fixed when the action is set, from the state
                    // snapshot, not when the button is clicked.
                    if (state.StateId == QuestStateId.Completed)
                    {
                        _transferAction = (() => AppViewModel.Forms.Open(FormType.MailForm,new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports)));
                    }
                    else
                    {
                        _transferAction = (() => AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations }));
                    }

                    break;

                case QuestsUtils.QuestTargetType.Hospital:
                    _transferAction = (() => MoveTotargetBuilding(BuildingTypeId.BuildingIdHospital));
                    break;

                case QuestsUtils.QuestTargetType.BlackMarket:
                case QuestsUtils.QuestTargetType.Help:
                case QuestsUtils.QuestTargetType.Mail:
                case QuestsUtils.QuestTargetType.Ratings:
                case QuestsUtils.QuestTargetType.UserProfile:
                case QuestsUtils.QuestTargetType.Embassy:
                case QuestsUtils.QuestTargetType.SendResources: 
                case QuestsUtils.QuestTargetType.None:
                    // These targets only close the form.
                    _transferAction = (() => AppViewModel.Forms.Close());
                    break;

                case QuestsUtils.QuestTargetType.UnitShopInfantry:
                    _transferAction = (() => OpenUnitShop(UnitShopBaseContext.Tab.Infantry));
                    break;

                case QuestsUtils.QuestTargetType.UnitShopAeroSpace:
                    _transferAction = (() => OpenUnitShop(UnitShopBaseContext.Tab.Aerospace));
                    break;

                case QuestsUtils.QuestTargetType.UnitShopArmored:
                    _transferAction = (() => OpenUnitShop(UnitShopBaseContext.Tab.Armoured));
                    break;

                case QuestsUtils.QuestTargetType.UnitShopArtillery:
                    _transferAction = (() => OpenUnitShop(UnitShopBaseContext.Tab.Artillery));
                    break;

                case QuestsUtils.QuestTargetType.ScientificCenter:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree }));
                    break;
                case QuestsUtils.QuestTargetType.Map:
                    _transferAction = (() =>
                        {
                            AppViewModel.Forms.Close();
                            AppViewModel.MainScene.OpenMap();
                        });
                    break;
                case QuestsUtils.QuestTargetType.ResourceClicker:
                    // Picks the first building whose local storage reports at least one unit. The
                    // form closes even when none is found, and the view moves only if a building
                    // was found.
                    _transferAction = (() =>
                    {
                        SceneObject obj;
                        using (var user = Assets.Model.Base.AppModel.ReadUser())
                        {
                            obj =
                                user.Sector.Buildings.FirstOrDefault(
                                    b => (b.BuildingInfo.LocalStorage != null) && (b.BuildingInfo.LocalStorage.GetAny() >= 1));
                        }
                        AppViewModel.Forms.Close();
                        if (obj != null)
                            AppViewModel.MainScene.Context.Sector.MoveToBuilding(obj.Id);
                    });
                    break;
                case QuestsUtils.QuestTargetType.TutorialQuests:
                    _transferAction = (() =>AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State{ RememberScrollPosition = false }));
                    break;
                
                case QuestsUtils.QuestTargetType.Profile:
                    _transferAction =(() =>AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile }));
                    break;
                case QuestsUtils.QuestTargetType.CreateAlliance:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.CreateAlliance }));
                    break;
                case QuestsUtils.QuestTargetType.ViralityForm:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(ViralityContext.Tab.ViralityInfo)));
                    break;
                case QuestsUtils.QuestTargetType.ActivateGem:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation }));
                    break;
                case QuestsUtils.QuestTargetType.CraftGem:
                    _transferAction = (() => AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Crafting }));
                    break;
            }
        }    

        static void OpenUnitShop(UnitShopBaseContext.Tab tab)
        {
            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
        }

        /// <summary>
        /// Prefers the existing technology object tied to the quest. Without one, it opens the info
        /// from the stored scene object type. The form opens after the read context is disposed.
        /// </summary>
        void OpenRequiredTechnology()
        {
            TechInfoContext.State st;
            UserRef<QuestState> stateProperty = CurrentQuestState;
            if (stateProperty.IsNull)
                return;

            using (var user = Assets.Model.Base.AppModel.ReadUser())
            {
                var state = CurrentQuestState.Get(user);

                SceneObject techObj = RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, state);
                st = techObj != null
                         ? new TechInfoContext.State(new UserRef<SceneObject>(user,techObj))
                         : new TechInfoContext.State(user,_sceneObjectType);
            }
            AppViewModel.Forms.Open(FormType.TechInfoForm, st);
            }

        /// <summary>
        /// If the sector has no building of that type, nothing happens and the form stays open.
        /// </summary>
        void MoveTotargetBuilding(int buildingType)
        {
            long? id = null;

            using (var user = Assets.Model.Base.AppModel.ReadUser())
            {
                var sot = user.Sector.GetBuildingByType(buildingType);
                if (sot != null)
                    id = sot.Id;
            }

            if (id != null)
            {
                AppViewModel.Forms.Close();
                AppViewModel.MainScene.Context.Sector.MoveToBuilding((long)id);
            }
        }

        /// <summary>
        /// Slot priority: a target slot from QuestsUtils for this prototype and type wins, else the
        /// object's own slot if nonzero, else the sector's target slot for its type, else -1. With
        /// slot 0, a sector slot of 7 and no quest slot, it moves to 7.
        /// </summary>
        void OpenRequiredBuilding()
        {
            UserRef<QuestState> stateProperty = CurrentQuestState;
            if (stateProperty.IsNull)
                return;
            int? slotId;
            using (var user = Assets.Model.Base.AppModel.ReadUser())
            {
                SceneObject obj = RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, CurrentQuestState.Get(user));
                slotId = obj.GraphicsInfo.SlotId != 0
                             ? obj.GraphicsInfo.SlotId
                             : user.Sector.GetTargetSlot(obj.TypeId);
                var targetSlot = QuestsUtils.GetTargetSlot(user, _prototypeId, _sceneObjectType.Id);
                if (targetSlot != null)
                    slotId = targetSlot;

                if (slotId == null)
                    slotId = -1;
            }
            AppViewModel.Forms.Close();
            AppViewModel.MainScene.Context.Sector.MoveToSlot((int)slotId);
        }
        #endregion

        #region Close Cmd

        public void OnGetRewardClick()
        {
            ExecuteCollectRewardCmd();
        }

        /// <summary>
        /// On success the command returns synchronously to the previous form. If it fails, the form
        /// stays open.
        /// </summary>
        public void ExecuteCollectRewardCmd()
        {
            new CloseQuestCmd(CurrentQuestState)
                   .IfOk(cmd => AppViewModel.Forms.OpenPreviousSync())
                   .Execute();
        }
        #endregion

        #region Close Quest

        public void OnReplayClick()
        {
        }

        /// <summary>
        /// Steps back to the previous form only for the tutorial-finishing prototype when a state
        /// is set; otherwise it closes the form. It relies on the prototype id from the last
        /// Refresh.
        /// </summary>
        public void OnInitQuest()
        {
            if (!CurrentQuestState.IsNull && (_prototypeId == FluentQuestId.FinishAllTutorial))
                AppViewModel.Forms.OpenPrevious();
            else
                AppViewModel.Forms.Close();
        }

        #endregion
    }
}
