/*
 * Inventory kinds in the action panel: Upgrading (0) or Powdering.
 */
namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
    public enum InventoryType
    {
        Upgrading = 0,
        Powdering
    }
}
