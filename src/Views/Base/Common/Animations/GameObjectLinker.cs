/*
 * Each frame, the change in a master Transform since the previous frame is added to every live
 * slave Transform on the selected axes. For position the change is the local position difference,
 * for rotation the world euler-angle difference, and for scale the ratio of new to old local
 * scale. OnEnable rebuilds one multicast event from the three mode flags and snapshots the master.
 * Update runs that event on each slave, then snapshots again so the next frame only sees new
 * movement. Because slaves receive deltas rather than copies, each keeps its own offset from the
 * master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.Base.Common.Animations
{
	public class GameObjectLinker : MonoBehaviour
	{
		/// <summary>
		/// Axis flags combine by bit, so All is 7 and None (0) turns a channel off entirely.
		/// </summary>
		[Flags]
		public enum PositionMode
		{
			None = 0,
			All = X | Y | Z,
			X   = 1 << 0,
			Y   = 1 << 1,
			Z   = 1 << 2,
			XY  = X | Y,
			XZ  = X | Z,
			YZ  = Y | Z,
		}

		/// <summary>
		/// Scale components with a smaller magnitude count as zero, which avoids dividing by a
		/// vanishing old scale.
		/// </summary>
		private const float Tolerance = 0.000001f;

		[ObservableProperty(EditedCallbackName = "OnEnable")]
		public Transform Master;

		[ObservableProperty(EditedCallbackName = "OnEnable")]
		public PositionMode Position;
		
		[ObservableProperty(EditedCallbackName = "OnEnable")]
		public PositionMode Rotation;
		
		[ObservableProperty(EditedCallbackName = "OnEnable")]
		public PositionMode Scale;

		[ObservableProperty(EditedCallbackName = "OnEnable")]
		public List<Transform> Slaves;

		/// <summary>
		/// Master values at the last snapshot; every handler subtracts these (or divides by them)
		/// to get this frame's change.
		/// </summary>
		protected Vector3 OldPosition = Vector3.zero;
		protected Vector3 OldRotation = Vector3.zero;
		protected Vector3 OldScale    = Vector3.zero;

		/// <summary>
		/// Holds only the handlers for channels with a non-zero mode; a null event means there is
		/// nothing to link.
		/// </summary>
		private event Action<Transform> SetTransformAction;

		public void OnEnable()
		{
			// Clearing first stops a repeated OnEnable from subscribing a handler twice; removing
			// a handler that is not subscribed does nothing.
			ClearAction();

			// Returning here leaves the event null, so Update exits immediately.
			if (!Master || Slaves == null || (Position == 0 && Rotation == 0 && Scale == 0))
			{
				return;
			}

			// The snapshot is taken before linking starts, so the first Update gives a zero delta
			// unless the master has already moved.
			SetOldValues();
			SetAction();
		}

		private void SetAction()
		{
			if (Position != 0)
			{
				SetTransformAction += SetPosition;
			}

			if (Rotation != 0)
			{
				SetTransformAction += SetRotation;
			}

			if (Scale != 0)
			{
				SetTransformAction += SetScale;
			}
		}

		private void ClearAction()
		{
			if (SetTransformAction != null)
			{
				SetTransformAction -= SetPosition;
				SetTransformAction -= SetRotation;
				SetTransformAction -= SetScale;
			}
		}

		public void Update()
		{
			if (SetTransformAction == null)
			{
				return;
			}

			// Unity's bool conversion drops null or destroyed slave Transforms.
			foreach (var slave in Slaves.Where(slaveTransform => slaveTransform))
			{
				SetTransformAction(slave);
			}

			// The snapshot is refreshed only after all slaves are updated, so every slave gets the
			// same delta this frame.
			SetOldValues();
		}

		protected virtual void SetOldValues()
		{
			if (!Master)
			{
				return;
			}

			OldPosition = Master.localPosition;
			OldRotation = Master.eulerAngles;
			OldScale    = Master.localScale;
		}

		protected virtual void SetPosition(Transform slave)
		{
			// Example: master moved from (0,0,0) to (1,2,0), slave at (5,5,5), Position = X gives
			// (6,5,5), because the unselected Y and Z are restored below.
			var newCoordinates = slave.localPosition
			                      + Master.localPosition
			                      - OldPosition;

			if ((Position & PositionMode.X) == 0)
			{
				newCoordinates.x = slave.localPosition.x;
			}

			if ((Position & PositionMode.Y) == 0)
			{
				newCoordinates.y = slave.localPosition.y;
			}

			if ((Position & PositionMode.Z) == 0)
			{
				newCoordinates.z = slave.localPosition.z;
			}

			slave.localPosition = newCoordinates;
		}

		private void SetRotation(Transform slave)
		{
			var newCoordinates = slave.eulerAngles
			                      + Master.eulerAngles
			                      - OldRotation;

			if ((Rotation & PositionMode.X) == 0)
			{
				newCoordinates.x = slave.eulerAngles.x;
			}

			if ((Rotation & PositionMode.Y) == 0)
			{
				newCoordinates.y = slave.eulerAngles.y;
			}

			if ((Rotation & PositionMode.Z) == 0)
			{
				newCoordinates.z = slave.eulerAngles.z;
			}

			slave.eulerAngles = newCoordinates;
		}

		private void SetScale(Transform slave)
		{
			// Example: OldScale.x 2, master now 4, slave 3 gives 3 * 4/2 = 6; when OldScale.x is
			// near zero the factor is 1 and the slave keeps its scale.
			var x = slave.localScale.x*(Math.Abs(OldScale.x) < Tolerance ? 1 : Master.localScale.x/OldScale.x);
			var y = slave.localScale.y*(Math.Abs(OldScale.y) < Tolerance ? 1 : Master.localScale.y/OldScale.y);
			var z = slave.localScale.z*(Math.Abs(OldScale.z) < Tolerance ? 1 : Master.localScale.z/OldScale.z);

			var newScale = new Vector3(x, y, z);
			// An unselected axis keeps the slave's own scale.
			if ((Scale & PositionMode.X) == 0)
			{
				newScale.x = slave.localScale.x;
			}

			if ((Scale & PositionMode.Y) == 0)
			{
				newScale.y = slave.localScale.y;
			}

			if ((Scale & PositionMode.Z) == 0)
			{
				newScale.z = slave.localScale.z;
			}

			slave.localScale = newScale;
		}
	}
}
