/*
 * Lets a layout engine create controls of type T by index, remove them, and measure and place
 * them; it also reports extra items and whether the container fits its panel.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts.Virtual.LayoutEngines
{
	public interface IControlProvider<T>
	{
		T AddControl(int index);

		void RemoveControl(T control);

		bool FitContainerToPanel { get; }

		bool IsControlVisible(T control);

		Vector2 GetControlSize(T control);

		Vector3 GetControlPosition(T control);

		Vector2 GetControlPivotOffset(T control);

		void SetControlPosition(T control, Vector3 position);
		void SetControlPositionOffset(T control, Vector3 offset);

		int GetAmountOfExtraItems();
	}
}
