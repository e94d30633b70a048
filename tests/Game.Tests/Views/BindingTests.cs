/*
 * The tests build small NGUI object trees in code, attach a binding, layout or panel component,
 * hand a context to a VariableDataContext with SetContext, and then advance the host with
 * Host.Step before checking widget state. Every test runs inside Main.Run, and the chat and action
 * panel tests also run inside Screens.InMainScene. Several objects are created inactive and
 * switched on only after their fields are filled, so the components start with a complete setup.
 * One test calls a private delegate through reflection to stand in for scrolling a list to its
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.AllianceSettings;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;
using Assets.Views.Base.Common.BindingListeners;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.Base.Common.Layouts;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Controls;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using Assets.Views.NGUI.Extensions.Bindings.UI.Text;
using Assets.Views.NGUI.Extensions.Layouts.Virtual;
using Assets.Views.NGUI.Extensions.UI;
using Assets.Views.Nords.Controls;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// A view bound to a context shows the context's values on the NGUI widgets.
    /// </summary>
    public class BindingTests
    {
        /// <summary>
        /// Each value is checked only after a Host.Step, which gives the binding a frame to push
        /// the context's value onto the label.
        /// </summary>
        [Fact]
        public void LabelShowsTheBoundStringAndFollowsItsChanges()
        {
            Main.Run(() =>
            {
                var view = new GameObject("item").AddComponent<VariableDataContext>();
                var labelObject = new GameObject("place");
                // The label object sits under the view, so its binding is inside the view whose
                // context is set below.
                labelObject.transform.parent = view.transform;
                var label = labelObject.AddComponent<UILabel>();
                // "Place" names the AllianceSimpleListItem property that is set below.
                labelObject.AddComponent<NguiTextBinding>().Path = new BindingPath("Place");

                var context = new AllianceSimpleListItem();
                context.Place.Set("3rd");
                view.SetContext(context);
                Host.Step(0.02f);
                Assert.Equal("3rd", label.text);

                context.Place.Set("1st");
                Host.Step(0.02f);
                Assert.Equal("1st", label.text);
            });
        }

        /// <summary>
        /// The path's target does not exist when the context is set and only appears after the list
        /// grows.
        /// </summary>
        [Fact]
        public void LabelBoundToAListIndexShowsTheItemAddedThereLater()
        {
            Main.Run(() =>
            {
                var view = new GameObject("list").AddComponent<VariableDataContext>();
                var labelObject = new GameObject("second");
                labelObject.transform.parent = view.transform;
                var label = labelObject.AddComponent<UILabel>();
                // "[1]" picks the list's second item, then its Language.
                labelObject.AddComponent<NguiTextBinding>().Path = new BindingPath("[1].Language");

                var list = new ContextList<LanguageListItemContext>();
                // With one item, index 1 is past the end when the view first binds.
                list.Set(new[] { new LanguageListItemContext.State { Language = Language.English } });
                view.SetContext(list);
                Host.Step(0.02f);

                list.Set(new[] { new LanguageListItemContext.State { Language = Language.English }, new LanguageListItemContext.State { Language = Language.German } });
                Host.Step(0.02f);
                // After the second Set, index 1 holds German, whose shown text is "Deutsch".
                Assert.Equal("Deutsch", label.text);
            });
        }

        /// <summary>
        /// The listener is added with nothing assigned, so the test shows which widget it acts on
        /// by default.
        /// </summary>
        [Fact]
        public void WidgetListenerWithNothingAssignedReanchorsItsWidgetWhenTheWidgetResizes()
        {
            Main.Run(() =>
            {
                var go = new GameObject("panel");
                var widget = go.AddComponent<UIWidget>();
                go.AddComponent<WidgetResetListener>();
                // This step lets the listener start before the widget is resized.
                Host.Step(0.02f);

                // The anchor is cleared first, so the assert can only pass if the resize set it
                // back to the widget.
                widget.leftAnchor.rect = null;
                widget.width = 120;
                Assert.Same(widget, widget.leftAnchor.rect);
            });
        }

        [Fact]
        public void LoaderBindingShowsOnlyTheModuleOfTheCurrentIndexAfterSwitchingBack()
        {
            Main.Run(() =>
            {
                var view = new GameObject("item").AddComponent<VariableDataContext>();
                var modules = new GameObject("modules");
                // Inactive while it is configured, so the loader and binding start with their
                // target and values in place.
                modules.SetActive(false);
                modules.transform.parent = view.transform;
                var loader = modules.AddComponent<ModuleLoader>();
                loader.LoadType = ModuleLoader.LoadTypes.OnDemand;
                var binding = modules.AddComponent<MultiLoaderBinding>();
                binding.Path = new BindingPath("Count");
                binding.Target = loader;
                // Count 0 maps to "a" and Count 1 maps to "b".
                binding.Values = new List<GameObject> { new GameObject("a"), new GameObject("b") };
                modules.SetActive(true);

                var context = new ExtractGemItemContext();
                view.SetContext(context);
                Host.Step(0.02f);
                context.Count.Set(1);
                context.Count.Set(0);
                // Count goes 1, 0, 1, so "b" is loaded, swapped for "a", then loaded again.
                context.Count.Set(1);

                // GetComponentsInChildren includes the object itself, so it is filtered out, and
                // inactive children are not listed.
                var shown = modules.GetComponentsInChildren<Transform>().Where(t => t.gameObject != modules).Select(t => t.name);
                // Unity names an instantiated copy with a "(Clone)" suffix; a single "b(Clone)"
                // means "a" was removed and "b" was not loaded twice.
                Assert.Equal(new[] { "b(Clone)" }, shown);
            });
        }

        /// <summary>A paged list whose view binds only the last-index path (no scroll index).</summary>
        private class PagedList : SimpleContext
        {
            /// <summary>
            /// Bound by the "Items" path and shown as 40-high rows from the template.
            /// </summary>
            public readonly Collection<AllianceSimpleListItem> Items = new Collection<AllianceSimpleListItem>();
            /// <summary>
            /// Written by the binding through its LastIndex path.
            /// </summary>
            public readonly IntProperty LastScrollPosition = new IntProperty();
        }

        /// <summary>
        /// The scroll index and remember position paths are left empty, so the last index path is
        /// the only one that writes back to the context.
        /// </summary>
        [Fact]
        public void VirtualListWithOnlyALastIndexPathWritesTheCountWhenItsLastRowIsReached()
        {
            Main.Run(() =>
            {
                var view = new GameObject("item").AddComponent<VariableDataContext>();
                var scroll = new GameObject("scroll");
                scroll.transform.parent = view.transform;
                scroll.AddComponent<UIPanel>();
                scroll.AddComponent<ScrollView>();
                var list = new GameObject("list");
                list.transform.parent = scroll.transform;
                list.AddComponent<UIWidget>();
                var controller = list.AddComponent<VirtualLayoutController>();
                controller.Template = new GameObject("row");
                controller.Template.AddComponent<UIWidget>().height = 40;
                var binding = list.AddComponent<VirtualLayoutBinding>();
                binding.Path = new BindingPath("Items");
                binding.LastIndex = new BindingPath("LastScrollPosition");
                // An empty path leaves this binding unused.
                binding.ScrollPositionIndexPath = new BindingPath("");
                binding.RememberPositionPath = new BindingPath("");

                var context = new PagedList();
                context.Items.Set(new[] { new AllianceSimpleListItem(), new AllianceSimpleListItem(), new AllianceSimpleListItem() });
                view.SetContext(context);
                Host.Step(0.02f);

                // The list is scrolled to its last row (index 2 of 3).
                var reached = (Action<int>)typeof(VirtualLayoutController).GetField("OnLastIndexReached", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
                reached(2);
                // Reaching index 2 of 3 items writes the item count, 3, rather than the index.
                Assert.Equal(3, context.LastScrollPosition.Value);
            });
        }

        /// <summary>J43: the chat form's pages opened on a tab past the pages set up (here two) stay on a page.</summary>
        [Fact]
        public void ChatPagesOpenedOnATabWithoutAPageStayOnTheirPage()
        {
            Main.Run(() => Screens.InMainScene(() =>
            {
                // The tab is set before the chat object becomes active, so the controller sees it
                // when it starts.
                AppViewModel.MainScene.Context.Chat.CurrentTab.Set(ChatTab.AllianceTrusted);
                var chat = new GameObject("chat");
                // Inactive until its pages are filled in.
                chat.SetActive(false);
                var pages = chat.AddComponent<ChatCameraSwipeController>();
                pages.Pages = new List<ChatCameraSwipeController.ChatPage>();
                // Only two pages exist, fewer than the tab set above would need.
                for (var i = 0; i < 2; i++)
                {
                    var messages = new GameObject("messages");
                    // Each page's message list starts inactive, so the assert shows the controller
                    // switching it on.
                    messages.SetActive(false);
                    pages.Pages.Add(new ChatCameraSwipeController.ChatPage { Widget = new GameObject("page").AddComponent<UIWidget>(), ContextListBinding = messages.AddComponent<ContextListBinding>() });
                }
                chat.SetActive(true);
                // The page shown gets its message list switched on.
                Assert.True(pages.Pages[0].ContextListBinding.gameObject.activeSelf);
            }));
        }

        /// <summary>An action panel (J14, J24) with one tab and no tab buttons, not yet started.</summary>
        private static NordsActionPanel ActionPanel()
        {
            // Not stepped here, so each caller decides whether the panel starts before or after it
            // is opened.
            var panel = new GameObject("panel").AddComponent<NordsActionPanel>();
            panel.Buttons = new List<GameObject>();
            // The single tab is the object the tests check to see whether the panel is shown.
            panel.Tabs = new List<GameObject> { new GameObject("tab") };
            return panel;
        }

        /// <summary>An action panel without tweens shows its tab as soon as it is opened.</summary>
        [Fact]
        public void ActionPanelWithoutTweensShowsItsTabWhenOpened()
        {
            Main.Run(() => Screens.InMainScene(() =>
            {
                var panel = ActionPanel();
                // Started before it is opened.
                Host.Step(0.02f);
                panel.IsOpened = true;
                // Checked right after the set with no further step, because with no tween there is
                // nothing to wait for.
                Assert.True(panel.Tabs[0].activeSelf);
            }));
        }

        /// <summary>An action panel opened and closed tells each state once, when its tween ends.</summary>
        [Fact]
        public void ActionPanelTellsEachOpenAndCloseOnce()
        {
            Main.Run(() => Screens.InMainScene(() =>
            {
                var panel = ActionPanel();
                // A disabled tween still gives the panel a tween to run, so the opened and closed
                // states are told when it ends.
                panel.gameObject.AddComponent<TweenAlpha>().enabled = false;
                Host.Step(0.02f);
                var told = new List<bool>();
                // Subscribed after the panel starts, so only the open and close below are
                // recorded.
                panel.OnStateChanged += told.Add;
                panel.IsOpened = true;
                // Two seconds is long enough for the tween to end before the panel is closed.
                Host.Step(2f);
                panel.IsOpened = false;
                Host.Step(2f);
                Assert.Equal(new[] { true, false }, told);
            }));
        }

        /// <summary>An action panel set open before it starts shows its tab once started.</summary>
        [Fact]
        public void ActionPanelSetOpenBeforeItStartsShowsItsTab()
        {
            Main.Run(() => Screens.InMainScene(() =>
            {
                var panel = ActionPanel();
                // Opened before the first step, so before the panel has started.
                panel.IsOpened = true;
                Host.Step(0.02f);
                Assert.True(panel.Tabs[0].activeSelf);
            }));
        }

        [Fact]
        public void NameClampedOnceTakesItsOwnWidthAgainWhenItsTextGetsShort()
        {
            Main.Run(() =>
            {
                var go = new GameObject("name and level");
                // Inactive while the control's parts and widths are assigned.
                go.SetActive(false);
                go.AddComponent<UIWidget>().width = 200;
                var control = go.AddComponent<Assets.Views.Base.Common.UI.NameLevelControl>();
                control.Gap = 10;
                control.Name = new GameObject("name").AddComponent<UITextAdapter>();
                var label = control.Name.gameObject.AddComponent<UILabel>();
                control.Level = new GameObject("level").AddComponent<UITextAdapter>();
                control.Level.width = 40;
                // 300 is wider than fits, since 300 + 10 + 40 is more than 200.
                control.Name.width = 300;
                go.SetActive(true);
                Host.Step(0.02f);
                // 150 is the widget's 200 less the level's 40 and the gap's 10.
                Assert.Equal(150, control.Name.width);

                control.Name.text = "Bob";
                Host.Step(0.02f);
                // The label may size to its text again; sized so, the level follows the name.
                Assert.Equal(UILabel.Overflow.ResizeFreely, label.overflowMethod);
                control.Name.width = 30;
                // -60 equals the 200-wide widget's left edge at -100 plus the name's 30 and the
                // gap's 10.
                Assert.Equal(-60f, control.Level.transform.localPosition.x);
            });
        }

        /// <summary>
        /// A reset requested while the object is switched off must still run once it is active
        /// again.
        /// </summary>
        [Fact]
        public void ScrollViewDeactivatedWhileAResetWaitsResetsAgainOnceActive()
        {
            Main.Run(() =>
            {
                var go = new GameObject("scroll");
                go.AddComponent<UIPanel>();
                var scroll = go.AddComponent<ScrollView>();
                Host.Step(0.02f);
                // Moves the view away from zero, so the reset has something to undo.
                scroll.MoveRelative(new Vector3(0f, 30f));
                scroll.ResetOnNextFrame();
                go.SetActive(false);
                go.SetActive(true);
                scroll.ResetOnNextFrame();
                // FrameDelay steps give the delayed reset its frames to run.
                for (var i = 0; i < scroll.FrameDelay; i++) Host.Step(0.02f);
                Assert.Equal(Vector3.zero, go.transform.localPosition);
            });
        }

        [Fact]
        public void LimitedLayoutInReverseSiblingOrderShowsItsHiddenWidgetsBackInOrder()
        {
            Main.Run(() =>
            {
                var layout = new GameObject("layout");
                layout.SetActive(false);
                // The layout is parented under an object with a UIPanel.
                layout.transform.parent = new GameObject("panel").AddComponent<UIPanel>().transform;
                layout.AddComponent<UIWidget>();
                // Reversed order lays the children out from "d" down to "a".
                layout.AddComponent<LayoutSortBySiblingIndex>().Reverse = true;
                var limited = layout.AddComponent<LimitationLineLayout>();
                limited.LimitationWidget = new GameObject("limit").AddComponent<UIWidget>();
                foreach (var name in new[] { "a", "b", "c", "d" })
                {
                    var child = new GameObject(name);
                    child.transform.parent = layout.transform;
                    // At 40 high each, a limit of 100 fits two rows, 60 fits one and 140 fits
                    // three.
                    child.AddComponent<UIWidget>().height = 40;
                }
                layout.SetActive(true);
                // Room for two rows (d, c), then for one (d), then for three (d, c, b).
                foreach (var height in new[] { 100, 60, 140 })
                {
                    limited.LimitationWidget.height = height;
                    limited.Execute();
                }
                // Hidden children are inactive and so not listed; the shown ones come back in
                // hierarchy order.
                var shown = layout.GetComponentsInChildren<UIWidget>().Where(w => w.gameObject != layout).Select(w => w.name);
                Assert.Equal(new[] { "b", "c", "d" }, shown);
            });
        }
    }
}
