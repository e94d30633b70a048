/*
 * A progress bar with a float value that can be read and set.
 */
namespace Assets.Views.Base.Common.UI
{
    public interface IProgressBar
    {
        float Value { get; set; }
    }
}
