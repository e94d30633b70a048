/*
 * Declares a parameterless void delegate type.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public delegate void VariableContextChangeDelegate();
}
