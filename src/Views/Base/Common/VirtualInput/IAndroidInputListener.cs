/*
 * Receives a pressed button together with the entered text, and keyboard size changes as an int.
 */
namespace Assets.Views.Base.Common.VirtualInput
{
    public interface IAndroidInputListener
    {
        void OnRecieve(AndroidInputButton button, string text);

        void OnKeyboardSizeChange(int size);
    }
}
