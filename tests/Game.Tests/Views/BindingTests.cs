using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceSettings;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;
using Assets.Views.Base.Common.BindingListeners;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Extensions.Bindings.UI.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// A view bound to a context shows the context's values on the NGUI widgets.
    /// </summary>
    public class BindingTests
    {
        [Fact]
        public void LabelShowsTheBoundStringAndFollowsItsChanges()
        {
            Main.Run(() =>
            {
                var view = new GameObject("item").AddComponent<VariableDataContext>();
                var labelObject = new GameObject("place");
                labelObject.transform.parent = view.transform;
                var label = labelObject.AddComponent<UILabel>();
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

        [Fact]
        public void LabelBoundToAListIndexShowsTheItemAddedThereLater()
        {
            Main.Run(() =>
            {
                var view = new GameObject("list").AddComponent<VariableDataContext>();
                var labelObject = new GameObject("second");
                labelObject.transform.parent = view.transform;
                var label = labelObject.AddComponent<UILabel>();
                labelObject.AddComponent<NguiTextBinding>().Path = new BindingPath("[1].Language");

                var list = new ContextList<LanguageListItemContext>();
                list.Set(new[] { new LanguageListItemContext.State { Language = Language.English } });
                view.SetContext(list);
                Host.Step(0.02f);

                list.Set(new[] { new LanguageListItemContext.State { Language = Language.English }, new LanguageListItemContext.State { Language = Language.German } });
                Host.Step(0.02f);
                Assert.Equal("Deutsch", label.text);
            });
        }

        [Fact]
        public void WidgetListenerWithNothingAssignedReanchorsItsWidgetWhenTheWidgetResizes()
        {
            Main.Run(() =>
            {
                var go = new GameObject("panel");
                var widget = go.AddComponent<UIWidget>();
                go.AddComponent<WidgetResetListener>();
                Host.Step(0.02f);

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
                modules.SetActive(false);
                modules.transform.parent = view.transform;
                var loader = modules.AddComponent<ModuleLoader>();
                loader.LoadType = ModuleLoader.LoadTypes.OnDemand;
                var binding = modules.AddComponent<MultiLoaderBinding>();
                binding.Path = new BindingPath("Count");
                binding.Target = loader;
                binding.Values = new List<GameObject> { new GameObject("a"), new GameObject("b") };
                modules.SetActive(true);

                var context = new ExtractGemItemContext();
                view.SetContext(context);
                Host.Step(0.02f);
                context.Count.Set(1);
                context.Count.Set(0);
                context.Count.Set(1);

                var shown = modules.GetComponentsInChildren<Transform>().Where(t => t.gameObject != modules).Select(t => t.name);
                Assert.Equal(new[] { "b(Clone)" }, shown);
            });
        }
    }
}
