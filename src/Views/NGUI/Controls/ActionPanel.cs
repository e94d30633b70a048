/*
 * Drives a tabbed panel whose Buttons and Tabs lists are paired by index: a click on a button
 * opens the panel, switches the tab or closes it, and an ActionPanelOpenButton toggles the whole
 * panel. Every open or close goes through UpdateState. It animates the UITweener components on
 * this GameObject and mirrors the state onto the open button. When the first tween finishes
 * opening, the last chosen tab is selected at the end of that frame, while closing clears the
 * selection at once. Init adds the button handlers and subscribes to main scene changes and camera
 * presses that close the panel; OnDestroy unsubscribes them where it can still reach their
 * sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.NGUI.Controls.MainScene;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [AddComponentMenu("Braredex/UI/Controls/Action Panel Script")]
    public class ActionPanel<T> : BaseView<T>, IGentlyDisabler where T : IContext, new()
    {
        /// <summary>
        /// The button at index i shows the tab at index i. Each button must carry a BoxCollider,
        /// and the two lists may differ in length.
        /// </summary>
        public ActionPanelOpenButton OpenButton;
        public List<GameObject> Buttons;
        public List<GameObject> Tabs;
        /// <summary>
        /// This object is hidden by switching off its widgets and colliders, not by deactivating
        /// it. It is shown when a tab button opens the panel and hidden when the closing tween
        /// finishes.
        /// </summary>
        public GameObject Background;

        private bool _isInited;
        private bool _isOpened;
        /// <summary>
        /// This is the tab index shown on the next open. It starts at 0, so the first open shows
        /// the first tab unless a button chose another.
        /// </summary>
        private int _lastSelectedIntex;
        /// <summary>
        /// -1 means no tab is selected. SelectTabWithIndex returns early for the index already
        /// held, so clearing from -1 does nothing.
        /// </summary>
        private int _selectedIndex = -1;
        private UITweener[] _contentTweens;
        /// <summary>
        /// This is kept so the next UpdateState can detach it before it attaches a callback for the
        /// new state.
        /// </summary>
        private EventDelegate _stateChanged;
        private GameObject _selectedTab;
        private Extensions.Buttons.TabButton _selectedButton;

        /// <summary>
        /// This is raised with the new state from a tween's finish callback, so a panel without
        /// UITweener components does not raise it.
        /// </summary>
        public event Action<bool> OnStateChanged;

        #region properties

        /// <summary>
        /// Before Init, the setter only records the value; Start applies it, unless a disable closes
        /// the panel first. After Init, setting the same value again does nothing.
        /// </summary>
        public bool IsOpened
        {
            get { return _isOpened; }
            set
            {
                if (!_isInited)
                {
                    _isOpened = value;
                    return;
                }

                if (_isOpened != value)
                {
                    UpdateState(value, false);
                }
            }
        }

        public bool GentlyDisabled { get; private set; }

        #endregion

        #region view events

        protected virtual void Start()
        {
            if (!_isInited)
            {
                Init();
                // A value given to IsOpened before Init was only stored, and the setter would now
                // see no change, so the open animation is started here directly.
                if (_isOpened) UpdateState(true, false);
            }
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            // The panel closes without animation, so it is shut whenever the component is
            // disabled.
            UpdateState(false, true);
        }

        /// <summary>
        /// This only re-enables the context, and the panel stays closed until it is opened again.
        /// The flag makes repeated calls do nothing.
        /// </summary>
        public void EnableGently()
        {
            if (GentlyDisabled)
            {
                GentlyDisabled = false;
                Context.Enable();
            }
        }

        public void DisableGently()
        {
            if (!GentlyDisabled)
            {
                GentlyDisabled = true;
                UpdateState(false, true);
                Context.Disable();
            }
        }

        private void Init()
        {
            if (_isInited)
            {
                return;
            }

            InitButtons();
            InitPanels();
            InitOpenButton();

            // Tween animation
            _contentTweens = GetComponents<UITweener>();
            if (_contentTweens != null && _contentTweens.Length > 0)
            {
                // This runs after each play of the first tween. After an opening play it selects
                // _lastSelectedIntex at frame end, and after a closing play it hides Background.
                // It reads _isOpened, so that field must already hold the new state when the tween
                // starts.
                _contentTweens[0].AddOnFinished(() =>
                {
                    if (_isOpened)
                    {
                        StartCoroutine("TweenFix");
                    }
                    if (!_isOpened && Background != null)
                    {
                        SetVisible(Background, false);
                    }
                });
            }

            // Any change of the active sector, of the global map mode or of the map position input
            // closes the panel.
            AppViewModel.MainScene.Context.SectorActive.OnChange += OnSectorActiveChange;
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += ClosePanel;
            AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange += ClosePanel;

            // The sector module or its drag camera may be absent. Pressing that camera closes the
            // panel only when both exist at Init.
            if (MainSceneView.Modules.Sector != null && MainSceneView.Modules.Sector.DragCamera != null)
            {
                MainSceneView.Modules.Sector.DragCamera.OnCameraPressed += ClosePanel;
            }
            _isInited = true;
        }

        protected override void OnDestroy() 
        {
            base.OnDestroy();

            if (OpenButton != null)
            {
                OpenButton.OnButtonClick -= OnActionPanelButtonClick;
            }

            if (MainSceneView.Modules.Sector != null && MainSceneView.Modules.Sector.DragCamera != null)
            {
                MainSceneView.Modules.Sector.DragCamera.OnCameraPressed -= ClosePanel;
            }

            // The main scene context may already be gone when this object is destroyed, and then
            // the three context handlers are left in place.
            var mainSceneViewContext = AppViewModel.MainScene.TryGetContext(null);
            if (mainSceneViewContext == null)
            {
                return;
            }

            mainSceneViewContext.SectorActive.OnChange -= OnSectorActiveChange;
            mainSceneViewContext.GlobalMap.GlobalMapMode.OnChange -= ClosePanel;
            mainSceneViewContext.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange -= ClosePanel;
        }

        #endregion

        #region private methods

        private IEnumerator TweenFix()
        {
            yield return new WaitForEndOfFrame();
            SelectTabWithIndex(_lastSelectedIntex);
        }

        /// <summary>
        /// Camera presses on the map views also close the panel. Removing a handler before adding
        /// it keeps one handler per view however often the sector changes.
        /// </summary>
        private void OnSectorActiveChange()
        {
            ClosePanel();

            var mapController = MainSceneView.Modules.Map;
            if (mapController == null)
            {
                return;
            }

            mapController.Controller.View.OnCameraPressed -= ClosePanel;
            mapController.Controller.View.OnCameraPressed += ClosePanel;
            mapController.ControllerTowers.View.OnCameraPressed -= ClosePanel;
            mapController.ControllerTowers.View.OnCameraPressed += ClosePanel;
        }
        
        private void InitOpenButton()
        {
            if (OpenButton != null)
            {
                OpenButton.OnButtonClick += OnActionPanelButtonClick;
            }
        }

        private void InitButtons()
        {
            for (var i = 0; i < Buttons.Count; i++)
            {
                var btn = Buttons[i];

                if (btn.GetComponent<BoxCollider>() == null)
                {
                    // This throws on the first button without a BoxCollider, and later buttons
                    // then get no handler.
                    throw new ArgumentException(
                        string.Format("GameObjects in ActionPanel::Buttons must contain BoxColider"));
                }

                var tabButton = btn.AddComponent<TabButtonBehaviour>();

                // A for loop shares one i across all lambdas, so without this copy every handler
                // would see Buttons.Count when clicked.
                var index = i; // Closure
                // Example with the panel closed: a click on button 2 stores 2, opens the panel and
                // shows Background, and tab 2 appears when the open tween ends. Clicking 2 again
                // closes the panel, while clicking 1 switches tabs.
                tabButton.Click += () =>
                {
                    if (!IsOpened)
                    {
                        HideGlobalMapCalc();
                        _lastSelectedIntex = index;
                        IsOpened = true;
                        if (Background != null)
                        {
                            SetVisible(Background, true);
                        }
                        return;
                    }

                    if (_selectedIndex == index)
                    {
                        IsOpened = false;
                        return;
                    }

                    SelectTabWithIndex(index);
                };
            }
        }

        private void InitPanels()
        {
            foreach (var go in Tabs)
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// The previous tab is hidden and the previous button deselected before the new ones are
        /// shown. -1 clears the selection and leaves _lastSelectedIntex unchanged.
        /// </summary>
        private void SelectTabWithIndex(int index)
        {
            if (_selectedIndex == index)
            {
                return;
            }

            if (_selectedTab != null)
            {
                _selectedTab.SetActive(false);
            }

            if (_selectedButton != null)
            {
                _selectedButton.IsSelected = false;
            }

            // An index inside either list counts: with 3 tabs and 4 buttons, index 3 selects only
            // the button. An index outside both lists still becomes _selectedIndex, and nothing is
            // shown.
            if (index > -1 && (index < Tabs.Count || index < Buttons.Count))
            {
                if (Tabs.Count > index)
                {
                    _selectedTab = Tabs[index];
                    _selectedTab.SetActive(true);   
                }

                if (Buttons.Count > index)
                {
                    _selectedButton = Buttons[index].GetComponent<Extensions.Buttons.TabButton>();
                    if (_selectedButton != null)
                    {
                        _selectedButton.IsSelected = true;
                    }   
                }
                _lastSelectedIntex = index;
            }

            _selectedIndex = index;
        }

        private void UpdateState(bool open, bool immediate)
        {
            // Init is forced here because OnDisabled and DisableGently may run before Start.
            if (!_isInited) Init();

            _isOpened = open;

            if (_contentTweens != null && _contentTweens.Length > 0)
            {
                var isFired = false;
                foreach (var tween in _contentTweens)
                {
                    if (!tween) continue; // Unity entity is null
                    // OnStateChanged is attached only to the first live tween, so it fires once.
                    // The previous call's callback is removed first, so only the latest state is told.
                    tween.onFinished.Remove(_stateChanged);
                    if (OnStateChanged != null && !isFired)
                    {
                        _stateChanged = new EventDelegate(() => OnStateChanged(open));
                        tween.AddOnFinished(_stateChanged);
                        isFired = true;
                    }

                    if (immediate)
                    {
                        // Immediate changes snap each tween to its open end (1) or closed end (0)
                        // instead of playing it.
                        tween.Sample(open ? 1f : 0f, false);
                        continue;
                    }
                    // Opening plays forward from 0 and closing plays backward from 1, so each play
                    // covers the whole animation even if the previous play was cut short.
                    tween.tweenFactor = open ? 0 : 1;
                    tween.Play(open);
                }
            }
            else
            {
                // With no tweens there is no finish callback, so the tab is shown or hidden right
                // away.
                SelectTabWithIndex(open ? _lastSelectedIntex : -1);
            }

            if (!open)
            {
                // Closing clears the tab at once, even while a closing animation is still running.
                SelectTabWithIndex(-1);
            }

            if (OpenButton != null)
            {
                OpenButton.SetIsOpened(open, immediate);
            }
        }

        private static void HideGlobalMapCalc()
        {
            // This runs before the panel opens. The flag's OnChange is wired to ClosePanel, so a
            // close it causes arrives while the panel is still shut and changes nothing.
            AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
        }

        #endregion

        #region handlers

        private void OnActionPanelButtonClick()
        {
            if (!IsOpened)
            {
                HideGlobalMapCalc();
            }
            IsOpened = !IsOpened;
        }

        private void ClosePanel()
        {
            IsOpened = false;
        }

        #endregion

        /// <summary>
        /// The object and every descendant are walked depth-first. The GameObjects stay active, and
        /// only their colliders and widgets are switched.
        /// </summary>
        private static void SetVisible(GameObject gameObject, bool visible)
        {
            SetNguiVisible(gameObject, visible);

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                SetVisible(gameObject.transform.GetChild(i).gameObject, visible);
            }
        }

        private static void SetNguiVisible(GameObject gameObject, bool visible)
        {
            var colliders = gameObject.GetComponents<Collider>();
            foreach (var collider in colliders)
            {
                collider.enabled = visible;
            }

            var widgets = gameObject.GetComponents<UIWidget>();
            foreach (var widget in widgets)
            {
                widget.enabled = visible;
            }
        }
    }
}
