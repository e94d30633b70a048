using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Gem lab form with three tabs. The storage list beside them is hidden on the Info tab and
    /// shown in activation or crafting mode on the others.
    /// </summary>
    public class GemsFormContext : FormContext<GemsFormContext.State>
    {
        public class State
        {
            public Tab TabToOpen;
        }

        /// <summary>
        /// Member order must match the tab indices used by TabIndex; TabIndex.Set(0) elsewhere
        /// means Info.
        /// </summary>
        public enum Tab
        {
            Info,
            Activation,
            Crafting
        }

        private IContext _currentTab;
        private IContext _gemsStorage;
        private UserRef<SceneObject> _userRef;

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly GemsActivationControlContext GemsActivationControl = new GemsActivationControlContext();
        public readonly GemsCraftingControlContext GemsCraftingControl = new GemsCraftingControlContext();
        public readonly GemsStorageControlContext GemsStorageControl = new GemsStorageControlContext();
        public readonly BoolProperty GemsStorageEnabled = new BoolProperty();

        public GemsFormContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            // 151 is the gem lab building type id; this same id is also used in
            // GemsStorageControlContext and OnGemSeleted.
            SceneObject gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab, 0);
            // Without a gem lab the form cannot open, so it fails early.
            if (gemLab == null)
                throw new Exception("SceneObject not found");

            TitleText.Set(Localizer.Instance.Localize("forms-gems-formTitle"));
            _userRef = new UserRef<SceneObject>(user, gemLab);
            BuildingInfo.Set(_userRef);
            // ChangeTabIndex does nothing until this is set, so tab changes before Initialize are
            // ignored.
            _gemsStorage = GemsStorageControl;
        }
    

        protected override void Refresh(UserReadContext user)
        {
            // Set returns false when the value did not change. OnChange then does not fire, so the
            // tab is applied by hand to make sure it is still shown on refresh.
            if (!TabIndex.Set((int) CurrentState.TabToOpen))
                ChangeTabIndex();
        }

        protected override void OnEnabled()
        {
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        private void TabIndexOnChange()
        {
            ChangeTabIndex();
        }

        private void ChangeTabIndex()
        {
            // GemsStorageEnabled is updated even when the early return below is taken.
            var tab = (Tab) TabIndex.Value;
            var previousTab = _currentTab;
            GemsStorageEnabled.Set(tab != Tab.Info);
            if (_gemsStorage == null)
                return;
            switch (tab)
            {
                case Tab.Info:
                {
                    HelpText.Set(string.Empty);
                    _currentTab = BuildingInfo;
                    GemsStorageControl.Set(new GemsStorageControlContext.Params
                        {
                            StorageState = GemsStorageControlContext.State.None,
                            GemSeletedAction = null
                        });
                    _gemsStorage.Disable();
                    break;
                }
                case Tab.Activation:
                {
                    HelpText.Set("forms-gems-activationGemsControlHelp");
                    _currentTab = GemsActivationControl;
                    GemsStorageControl.Set(new GemsStorageControlContext.Params
                        {
                            StorageState = GemsStorageControlContext.State.Activation,
                            GemSeletedAction = OnGemSeleted
                        });
                    _gemsStorage.Enable();
                    break;
                }

                case Tab.Crafting:
                {
                    HelpText.Set("forms-gems-craftingGemsControl-help");
                    // Any half-filled pair is dropped each time the Crafting tab opens.
                    GemsCraftingControl.Clear();
                    _currentTab = GemsCraftingControl;
                    GemsStorageControl.Set(new GemsStorageControlContext.Params
                        {
                            StorageState = GemsStorageControlContext.State.Crafting,
                            GemSeletedAction = OnGemSeleted
                        });
                    _gemsStorage.Enable();
                    break;
                }
                default:
                {
                    // Any TabIndex value outside the three tabs ends up here.
                    throw new InvalidOperationException("Tab doesn't exists");
                }
            }
            // The previous tab is disabled here when the tab changes.
            if (previousTab != null && previousTab != _currentTab)
                previousTab.Disable();
            _currentTab.Enable();
            // Saved so the same tab opens next time.
            CurrentState.TabToOpen = tab;
        }

        protected void OnGemSeleted(long gemId, int gemTypeId, int gemLevel)
        {
            // Selections that arrive while the storage list is hidden (Info tab) are dropped.
            if (!GemsStorageEnabled.Value)
                return;
            switch ((Tab) TabIndex.Value)
            {
                case Tab.Activation:
                {
                    GemsActivationControl.OnGemSelected(gemId, gemTypeId, gemLevel);
                    break;
                }
                case Tab.Crafting:
                {
                    // The highest level equals the LevelInfos length; a gem at that level cannot
                    // be merged any further.
                    var gemLevelHighest = StaticData.GetObjectType(gemTypeId).GemInfo.LevelInfos.Length;
                    if (gemLevel == gemLevelHighest)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-gemHasHighestLevel"), DialogResult.Ok);
                        return;
                    }
                    int gemLabLevel;
                    using (var user = AppModel.ReadUser())
                    {
                        // Assumes a gem lab exists, which Initialize already required; otherwise
                        // gemLab would be null.
                        var gemLab = user.Sector.Buildings.FirstOrDefault(so => so.TypeId == BuildingTypeId.BuildingIdGemsLab);
                        gemLabLevel = gemLab.Level;
                    }
                    // The lab allows results up to one level above its own. Example: lab level 3
                    // allows merging level-4 gems, while level-5 gems are refused.
                    if (gemLabLevel + 1 < gemLevel)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("popups-gems-craftingGemPopup-attentionArticle-gemHighLevel"),
                            DialogResult.Ok,
                            true,
                            (DialogResult result) =>
                            {
                                // Ok sends the player to the Info tab, where the building can be
                                // upgraded.
                                if (result == DialogResult.Ok)
                                    TabIndex.Set(0);
                            },
                            null,
                            Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel")
                            );
                        return;
                    }
                    GemsCraftingControl.OnGemSelected(gemId, gemTypeId, gemLevel);
                    break;
                }
            }
        }
    
        protected void OnButtonBlackMarketClick()
        {
            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.GemChests));
        }
    }
}
