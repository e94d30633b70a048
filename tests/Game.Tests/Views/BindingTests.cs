using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Bindings.UI.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// A view bound to a context shows the context's values on the NGUI widgets (issue 13).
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
    }
}
