/*
 * Adds PreviousIndex, the value Index held just before the base OnChange applies each change; it
 * reads 0 until the first change.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
  public class TabsContextExtended : TabsContext
  {
    public TabsContextExtended(params IContext[] tabItems)
      : base(tabItems)
    {
    }

    public TabsContextExtended(params TabItem[] tabItems)
      : base(tabItems)
    {
    }

    public int PreviousIndex { get; private set; }

    protected override void OnChange()
    {
      PreviousIndex = Index;
      base.OnChange();
    }
  }
}
