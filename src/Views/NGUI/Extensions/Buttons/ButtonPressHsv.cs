/*
 * Forwards NGUI press and drag events to StateController components, always with tweening. It sets
 * Active while this object is pressed and Normal otherwise. With Recursively set, every
 * StateController among all descendants is driven too, depth first.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	[ExecuteInEditMode]
	[AddComponentMenu("Braredex/Buttons/Button Press HSV")]
	public class ButtonPressHsv : MonoBehaviour
	{
		public Base.Common.Buttons.StateController Target;
		public bool Recursively;
		[System.NonSerialized] public Collider Collider;
		public bool ProcessDrag = true;
		protected void Start()
		{
			if (!Target)
			{
				Target = GetComponent<Base.Common.Buttons.StateController>();
			}
			var widget = GetComponent<UIWidget>();
			if (widget)
			{
				// Keeps the box collider matching the widget size, so the pressable area follows
				// the visuals.
				widget.autoResizeBoxCollider = true;
				widget.ResizeCollider();
			}
		}
		protected void OnDestroy()
		{
			// Collider is not serialized, so only code can set it; it is destroyed together with
			// this component.
			if (Collider)
			{
				UnityEngine.Object.DestroyImmediate(Collider);
			}
		}
		protected virtual void OnPress(bool isPressed)
		{
			// Ignored unless the touch is currently over this object.
			if (UICamera.currentTouch.current == gameObject)
			{
				SetPressingState(isPressed ? Base.Common.Buttons.ChangableState.Active : Base.Common.Buttons.ChangableState.Normal);
			}
		}
		protected virtual void OnDragOver()
		{
			// ProcessDrag gates only dragging back over the button; dragging out always resets to
			// Normal.
			if(!ProcessDrag)return;
			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState(Base.Common.Buttons.ChangableState.Active);
			}
		}
		protected virtual void OnDragOut()
		{
			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState(Base.Common.Buttons.ChangableState.Normal);
			}
		}
		public void SetPressingState(Base.Common.Buttons.ChangableState state)
		{
			if (Target)
			{
				Target.SetStateAndForceTweenState(state, true);
			}
			if (Recursively)
			{
				SetRecursively(transform, state);
			}
		}
		protected void SetRecursively(Transform tr, Base.Common.Buttons.ChangableState state)
		{
			foreach (Transform t in tr)
			{
				var bsh = t.GetComponent<Base.Common.Buttons.StateController>();
				if (bsh)
				{
					bsh.SetStateAndForceTweenState(state, true);
				}
				SetRecursively(t, state);
			}
		}
	}
}
