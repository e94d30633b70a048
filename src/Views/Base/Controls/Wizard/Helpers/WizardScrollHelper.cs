/*
 * Closes the wizard popup once the user has dragged far enough during listed steps. Vertical
 * movement from the scroll view and the draggable camera is summed as absolute values. When the
 * sum exceeds Threshold while a wizard is active on a listed step, the sum resets and the popup
 * closes.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardScrollHelper : MonoBehaviour
	{
		public ScrollView ScrollView;
		public DraggableCamera Camera;
		public float Threshold = 100f; 
         	
		private float _totalOffset;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> RunOnSteps;

		protected void Awake()
		{
			if (ScrollView == null && Camera == null)
				throw new Exception("WizardScrollHelper. Missing event source.");
		}

		protected void OnEnable()
		{
			if (ScrollView != null)
				ScrollView.OnRelativeMove += HadleDrag;
			if(Camera!= null)
				Camera.OnDrag += HadleDrag;
		}

		protected void OnDisable()
		{
			if (ScrollView != null)
				ScrollView.OnRelativeMove -= HadleDrag;
			if(Camera!= null)
				Camera.OnDrag -= HadleDrag;
		}

		private void HadleDrag(Vector3 offset)
		{
			// With Threshold 100, drags of 40, -40 and 30 sum to 110 and close the popup. The sum
			// also grows when no step is listed, and it resets only on close.
			_totalOffset += Math.Abs(offset.y);

			if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard || _totalOffset <= Threshold ||
			    !RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId))
				return;

			_totalOffset = 0;
			SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
		}

		private void HadleDrag(Vector2 offset)
		{
			HadleDrag(new Vector3(offset.x, offset.y));
		}
	}
}
