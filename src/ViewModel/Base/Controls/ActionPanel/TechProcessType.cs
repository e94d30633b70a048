/*
 * Technology process kinds: Research (0), Discovering or Update.
 */
namespace Assets.ViewModel.Base.Controls.ActionPanel {
    public enum TechProcessType {
        Research = 0,
        Discovering,
        Update
    }
}
