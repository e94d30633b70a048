/*
 * Form context for building info, whose State names the scene object to show: an existing object,
 * or a buying object created or looked up from a type. Subscribe hooks change events on that
 * object, and Refresh updates the title on every pass. Refresh hands the state to the BuildingInfo
 * tab only on the first pass after a state change. When the tab reports that construction started,
 * the state is pointed at the new object and the form resubscribes.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingInfoContext : FormContext<BuildingInfoContext.State>
    {
        public class State
        {
            public UserRef<SceneObject> ObjectRef;
            public int? SlotId;
            public UserRef<SceneObject> CurrentSotRef;

            public BuildingInfoTabContext.Mode Mode;

            public State() { }

            public State(UserRef<SceneObject> sceneObjectRef)
            {
                ObjectRef = sceneObjectRef;
                Mode = BuildingInfoTabContext.Mode.Full;
            }

            /// <summary>
            /// Makes a new buying building of the type with its construction level forced to
            /// requiredLevel. SlotId is left null, and the user read context is open only while the
            /// reference is set.
            /// </summary>
            public State(SceneObjectType type, BuildingInfoTabContext.Mode mode, int requiredLevel)
            {
                SlotId = null;
                Mode = mode;
                using (var user = AppModel.ReadUser())
                {
                    var so = SceneObjectFactory.MakeBuyingBuilding(type);
                    so.ConstructionInfo.Level = requiredLevel;
                    ObjectRef.Set(user, so);
                }
            }

            /// <summary>
            /// Takes the object from the user's buying data for this type and always uses Full
            /// mode.
            /// </summary>
            public State(SceneObjectType type, int? slotId)
            {
                SlotId = slotId;
                Mode = BuildingInfoTabContext.Mode.Full;
                using (var user = AppModel.ReadUser())
                {
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
                }
            }

            /// <summary>
            /// Same as the previous constructor, but also keeps the reference to the current object
            /// for the tab.
            /// </summary>
            public State(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
            {
                SlotId = slotId;
                Mode = BuildingInfoTabContext.Mode.Full;
                using (var user = AppModel.ReadUser())
                {
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
                }
                CurrentSotRef = currentSotRef;
            }
        }

        /// <summary>
        /// Set by every state change and cleared after the tab is initialized. Later refreshes
        /// therefore update only the title, and the tab keeps its own state.
        /// </summary>
        private bool _firstRefresh;

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(true);

        protected override void OnStateChanged()
        {
            _firstRefresh = true;
        }

        protected override void Subscribe(UserReadContext user)
        {
            CheckEmptyState();

            // With no object there is nothing to subscribe to, while Refresh throws for the same
            // state.
            if (CurrentState.ObjectRef.IsNull)
                return;

            var so = CurrentState.ObjectRef.Get(user);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged); // Because of MaxLevel
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged); // Because of Model

            if(BuildingInfo != null)
            {
                // Removing the handler before adding it keeps one registration, even though
                // Subscribe runs again after every resubscribe.
                BuildingInfo.OnSceneObjectConstructionStarted -= SetObject;
                BuildingInfo.OnSceneObjectConstructionStarted += SetObject;
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null || CurrentState.ObjectRef.IsNull)
                throw new InvalidOperationException("Cannot initialize BuildingInfoViewModel, wrong state.");

            var so = CurrentState.ObjectRef.Get(user);
            TitleText.Set(BuildingFormatHelper.GetFormatedBuildingString(so.Type));

            if (_firstRefresh)
            {
                _firstRefresh = false;
                BuildingInfo.Set(CurrentState.ObjectRef, CurrentState.SlotId, CurrentState.CurrentSotRef, CurrentState.Mode);
            }
        }

        /// <summary>
        /// Stores a fresh reference and marks the form dirty with resubscription, so events are
        /// hooked on the new object rather than the old one.
        /// </summary>
        private void SetObject(UserReadContext user, SceneObject so)
        {
            CurrentState.ObjectRef = new UserRef<SceneObject>(user, so);
            MarkAsDirtyAndResubscribe();
        }
    }
}
