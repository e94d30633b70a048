/*
 * Drives the hospital form, which has two tabs: the hospital tab and a building info tab that is
 * always paired with a bonus panel. Initialize finds the hospital building, keeps a UserRef to it,
 * and throws if none is found. While the form is enabled, TabIndex changes call SetTab, which
 * disables the current child, sets up the chosen tab and enables it. Bonus is enabled and disabled
 * together with BuildingInfo. Refresh always returns to the hospital tab. EnableChildren and
 * DisableChildren touch only the current tab and its paired bonus panel.
 */
using System;
using System.ComponentModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.HospitalForm
{
    public class HospitalFormContext : FormContext<HospitalFormContext>
    {
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly HospitalTabContext Hospital = new HospitalTabContext();
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly HospitalBonusContext Bonus = new HospitalBonusContext();

        /// <summary>
        /// Null until SetTab first runs; when it is BuildingInfo, Bonus counts as active too.
        /// </summary>
        private IContext _context;
        private UserRef<SceneObject> _objectRef;

        protected override void Initialize(UserReadContext user)
        {
            SceneObject hospital = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdHospital, 0);
            // A null lookup aborts initialization with an exception instead of leaving _objectRef
            // unset.
            if (hospital == null) throw new NullReferenceException("Hospital so not found");

            HelpText.Set("controls-wizardPopup-hospital");
            TitleText.Set(hospital.Type.Name);
            _objectRef = new UserRef<SceneObject>(user, hospital);
        }

        protected override void EnableChildren()
        {
            if (_context != null)
                _context.Enable();

            if (_context == BuildingInfo)
                ((IContext)Bonus).Enable();
        }

        protected override void DisableChildren()
        {
            if (_context != null)
                _context.Disable();

            if (_context == BuildingInfo)
                ((IContext)Bonus).Disable();
        }

        protected override void OnEnabled()
        {
            TabIndex.OnChange += SetTab;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= SetTab;
        }

        protected override void Refresh(UserReadContext user)
        {
            // When the index differs, setting it goes through the OnChange handler; when the index
            // already matches, SetTab is called directly so the tab is still rebuilt.
            if (TabIndex.Value != (int)Tab.Hospital)
                TabIndex.Set((int)Tab.Hospital);
            else
                SetTab();
        }

        private void SetTab()
        {
            // The previous tab and its bonus panel are disabled before _context is replaced,
            // otherwise they would stay enabled alongside the new tab.
            if (_context != null)
                _context.Disable();

            if (_context == BuildingInfo)
                ((IContext)Bonus).Disable();

            var tab = (Tab)TabIndex.Value;
            switch (tab)
            {
                case Tab.BuildingInfo:
                    BuildingInfo.Set(_objectRef);
                    Bonus.Set(_objectRef);
                    _context = BuildingInfo;
                    break;
                case Tab.Hospital:
                    Hospital.Set(true);
                    _context = Hospital;
                    break;
                default:
                    // Any TabIndex value other than the two tabs throws here, after the previous
                    // tab has already been disabled.
                    throw new InvalidEnumArgumentException("Invalid tab index in Hospital form context");
            }

            if (_context != null)
                _context.Enable();

            if (_context == BuildingInfo)
                ((IContext)Bonus).Enable();
        }

        /// <summary>
        /// Shows resurrection bonus percentages for the building's current and next level. It
        /// listens to level, type and construction events of the building given to Set.
        /// </summary>
        public class HospitalBonusContext : RefreshableContext
        {
            public readonly StringProperty CurrentAttack = new StringProperty();
            public readonly StringProperty NextAttack = new StringProperty();
            public readonly StringProperty CurrentDef = new StringProperty();
            public readonly StringProperty NextDef = new StringProperty();

            private UserRef<SceneObject> _sceneObjectRef;

            public HospitalBonusContext()
            {
            }

            public void Set(UserRef<SceneObject> objectRef)
            {
                // Set only stores the ref; subscriptions happen when the panel is enabled, which
                // SetTab does right after calling Set.
                _sceneObjectRef = objectRef;
            }

            protected override void Subscribe(UserReadContext user)
            {
                if (_sceneObjectRef.IsNull)
                    return;

                var sceneObject = _sceneObjectRef.Get(user);

                Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnLevelChanged);
                Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
                Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
                Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionFinished);
            }

            protected override void Refresh(UserReadContext user)
            {
                if (_sceneObjectRef.IsNull)
                    return;

                var sceneObject = _sceneObjectRef.Get(user);
                SceneObjectType sceneObjectType = sceneObject.Type;
                
                BuildingLevelInfo curLevelInfo = sceneObjectType.BuildingInfo.GetLevelInfo(sceneObject.Level);
                // When the next level has no info, SetBonus returns and leaves NextAttack and
                // NextDef as they were.
                BuildingLevelInfo nextLevelInfo = sceneObjectType.BuildingInfo.GetLevelInfo(sceneObject.Level + 1);

                SetBonus(curLevelInfo, CurrentAttack, CurrentDef);
                SetBonus(nextLevelInfo, NextAttack, NextDef);
            }

            private void SetBonus(BuildingLevelInfo levelInfo, StringProperty attack, StringProperty def)
            {
                if (levelInfo == null)
                    return;

                ILocalizator loc = Localizer.Instance;

                double valueAttack = levelInfo.FreeLossesResurrectionPercentAttack ?? 0;
                double valueDef = levelInfo.FreeLossesResurrectionPercentDefence ?? 0;
                // Missing percentages count as 0. If attack and defence are equal, attack gets the
                // bare "{0}" format and defence stays empty. For example, 10 and 10 give "10%" and
                // "", and 10 and 5 give the localized attack text with "10%" and the defence text
                // with "5%". 0 and 5 give "" and the defence text, and 0 and 0 give two empty
                // strings.
                bool isSymmetrical = Math.Abs(valueAttack - valueDef) <= Double.Epsilon;
                string bonusAttackText = valueAttack <= 0
                    ? String.Empty
                    : !isSymmetrical
                        ? loc.Localize("forms-hospital-attackBonus")
                        : "{0}";
                string bonusDefText = valueDef <= 0 || isSymmetrical
                    ? String.Empty
                    : loc.Localize("forms-hospital-defBonus");

                attack.Set(String.Format(bonusAttackText, String.Format("{0}%", valueAttack)));
                def.Set(String.Format(bonusDefText, String.Format("{0}%", valueDef)));
            }
        }
    }
}
