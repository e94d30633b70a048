/*
 * An item's place in a progress sequence: First (0), Middle or Last.
 */
namespace Assets.ViewModel.Base.Forms.Tournaments {
    public enum ProgressItemPositionType {
        First = 0,
        Middle,
        Last
    }
}
