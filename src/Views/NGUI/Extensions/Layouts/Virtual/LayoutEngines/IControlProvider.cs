/*
 * Lets a virtual layout engine create controls by index and remove them. It can query each
 * control's visibility, size, position and pivot offset. It can set a control's position or an
 * offset, read a FitContainerToPanel flag, and get a count of extra items.
 */
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public interface IControlProvider<T>
    {
        //layout stuff
        T AddControl(int index);
        void RemoveControl(T control);
        bool FitContainerToPanel          { get; }
        bool IsControlVisible(T control);

        Vector2 GetControlSize(T control);
        Vector3 GetControlPosition(T control);
        Vector2 GetControlPivotOffset(T control);

        void SetControlPosition(T control, Vector3 position);
        void SetControlPositionOffset(T control, Vector3 offset);

        int GetAmountOfExtraItems();
    }
}
