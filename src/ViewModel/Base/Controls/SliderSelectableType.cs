/*
 * What a slider selects: Varia (0) or ConstructionBlock.
 */
namespace Assets.ViewModel.Base.Controls {
    public enum SliderSelectableType {
        Varia = 0,
        ConstructionBlock
    }
}
