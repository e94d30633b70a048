/*
 * Forwards press and drag on this object to a StateController, always tweened: Active while held
 * and Normal on release. It can optionally forward the same state to every StateController among
 * its descendants. Start falls back to a StateController on the same object and makes the widget's
 * box collider follow the widget's size.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	/// Common button logic, that sending its state to <see cref="StateController"/>
	/// </summary>
	[ExecuteInEditMode, AddComponentMenu("Braredex/Buttons/Button Press HSV")]
	public class ButtonPressHsv : MonoBehaviour
	{
		public StateController Target;
		public bool Recursively;
		[System.NonSerialized]
		public Collider Collider;

		/// <summary>
		/// Gates only drag-over; drag-out still returns to Normal.
		/// </summary>
		public bool ProcessDrag = true;

		protected void Start()
		{
			if (!Target)
			{
				Target = GetComponent<StateController>();
			}

			UIWidget widg = GetComponent<UIWidget>();
			if(widg)
			{
				widg.autoResizeBoxCollider = true;
				widg.ResizeCollider();
			}
		}

		protected void OnDestroy()
		{
			// Destroys whatever collider was assigned to Collider together with this component.
			if ( Collider )
			{
				DestroyImmediate( Collider );
			}
		}

		protected virtual void OnPress(bool isPressed)
		{
			// Ignored when the touch is over another object, such as a release after dragging off,
			// leaving the reset to OnDragOut.
			if (UICamera.currentTouch.current == gameObject)
			{
				SetPressingState(isPressed ? ChangableState.Active : ChangableState.Normal);
			}
		}

		protected virtual void OnDragOver()
		{
			if (!ProcessDrag) return;

			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState(ChangableState.Active);
			}
		}

		protected virtual void OnDragOut()
		{
			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState(ChangableState.Normal);
			}
		}

		public void SetPressingState(ChangableState state)
		{
			if (Target)
			{
				Target.SetStateAndForceTweenState( state , true );
			}
			if (Recursively)
			{
				SetRecursively(transform, state);
			}
		}

		protected void SetRecursively(Transform tr, ChangableState state)
		{
			// Walks all descendants depth-first, not just direct children; this object's own
			// controller is reached only through Target.
			foreach ( Transform transform in tr )
			{
				StateController stateController = transform.GetComponent<StateController>();
				if ( stateController )
				{
					stateController.SetStateAndForceTweenState( state, true );
				}
				SetRecursively(transform, state);
			}
		}
	}

}
