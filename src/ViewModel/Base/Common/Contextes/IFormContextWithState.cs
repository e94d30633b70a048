/*
 * A form context holding an untyped state object that can be read and replaced.
 */
namespace Assets.ViewModel.Base.Common.Contextes {
    public interface  IFormContextWithState {
        object RawState { get; set; }
    }
}
