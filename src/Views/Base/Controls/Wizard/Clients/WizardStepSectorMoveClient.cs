/*
 * Moves a sector drag camera to TargetObject during listed steps and then places the popup. With
 * MoveDirectly, it waits SkipFrames frames, calls OnMove and tweens the camera. When the tween
 * finishes it runs the step callback and then ProcessPopupPosition. With WaitForEvent, the
 * callback is stored and SubscribeDrag lets a subclass report a move through HandleExternalMoving,
 * which ends the step the same way. Subclasses supply the camera, context, target placement and
 * clicker.
 */
using System;
using System.Collections;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public abstract class WizardStepSectorMoveClient : WizardStepClient
	{
		protected const string ArrowPrefabPath = "Prefabs/Wizard/ClickerArrow";

		public enum BehaviorType
		{
			MoveDirectly,
			WaitForEvent
		}
		
		public BehaviorType Behavior;
		public GameObject TargetObject;
		public bool TargetIsClicker;
		public bool TweenZoom;
		public float TargetZoomValue;

		protected GameObject Arrow;

		protected Action Callback;

		public int SkipFrames = 1;

		protected abstract DragCamera SectorDragCamera { get; }
		protected abstract SectorContext Context { get; }

		protected virtual void SubscribeDrag()
		{

		}

		protected virtual void UnsubscribeDrag()
		{

		}

		protected abstract void SetTarget();
		protected abstract GameObject GetClickerObj();

		protected virtual void OnMove()
		{

		}

		protected override void RunImplementation(Action callback)
		{
			switch (Behavior)
			{
				case BehaviorType.MoveDirectly:
					StartCoroutine(RunCallback(callback));
					break;
				case BehaviorType.WaitForEvent:
					Callback = callback;
					SubscribeDrag();
					break;
			}
		}
		
		private IEnumerator RunCallback(Action callback)
		{
			// Without a camera the coroutine ends and the step callback is never run.
			if (SectorDragCamera == null)
				yield break;
			
			for (int i = 0; i < SkipFrames; i++)
			{
				yield return null;
			}

			OnMove();
			Move(callback);
		}

		protected Transform GetChildByName(Transform tr, string childName)
		{
			// Direct children are checked before any subtree, so at each level a direct child wins
			// over a deeper match with the same name.
			var child = tr.FindChild(childName);
			if (child != null)
				return child;
			
			foreach (Transform item in tr)
			{
				child = GetChildByName(item.transform, childName);
				if (child != null)
					return child;
			}
             
			return null;
		}

		protected IEnumerator RemoveArrowWithDelay()
		{
			yield return new WaitForSeconds(10);
			GameObject.DestroyImmediate(Arrow);
		}

		protected void ProcessPopupPosition()
		{
			if (!TargetIsClicker)
			{
				SetTarget();
			}
			else
			{
				var clicker = GetClickerObj();
				if (clicker != null)
					SetUpClicker(clicker.gameObject);
			}
		}

		protected void Move(Action callback)
		{
			if (SectorDragCamera == null)
				return;
			
			// The target's world position is converted into the camera parent's local space. Its z
			// is then taken from the camera, so the tween keeps the camera's depth.
			var position = SectorDragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(TargetObject.transform.position);
			position.z = SectorDragCamera.transform.localPosition.z;

			SectorDragCamera.MoveCameraWithTweener(position, () =>
			{
				callback();
				ProcessPopupPosition();
			}, TweenZoom, TargetZoomValue);
		}
		
		private void SetUpClicker(GameObject clicker)
		{
			var originalArrow = Resources.Load<GameObject>(ArrowPrefabPath);
			if (originalArrow == null)
				return;

			// Action 1 makes a click on the clicker advance the wizard, and ClickerHelper removes
			// the arrow on that same click.
			var comp = clicker.AddComponent<WizardPopupClickHandler>();
			comp.Action = 1;

			var helper = clicker.AddComponent<ClickerHelper>();
			
			Arrow = clicker.AddChildWithInit(originalArrow);  
			
			var transform = Arrow.transform;
			transform.localScale = Vector3.one;
			// The arrow sits 100 units above the clicker and is destroyed after 10 seconds if it
			// was not clicked first.
			transform.localPosition = new Vector3(0f, 100f, 0f);

			helper.Target = Arrow;

			StartCoroutine(RemoveArrowWithDelay());
		}
		
		protected Vector3 GetPosition()
		{
			var pos = SectorDragCamera.Camera.transform.position;
			var shiftPos = TargetObject.transform.position - pos;
			return shiftPos;
		}

		protected void HandleExternalMoving(GameObject target)
		{
			UnsubscribeDrag();
			if (target == null)
				return;

			Context.HideAllSelectors();

			TargetObject = target;
			// Callback is only set by the WaitForEvent branch of RunImplementation, so that branch
			// must have run first.
			Callback();
			ProcessPopupPosition();
		}

		public class ClickerHelper : MonoBehaviour
		{
			public GameObject Target;

			public void OnClick()
			{
				if (Target != null)
					GameObject.DestroyImmediate(Target);
			}
		}
	}
}
