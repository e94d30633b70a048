/*
 * Links position in world space rather than local space, so a slave follows the master's world
 * movement even when their parents differ; rotation and scale linking is unchanged.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	public class GameObjectWorldLinker : GameObjectLinker
	{
		protected override void SetPosition(Transform slave)
		{
			// Unlike the base handler, this one returns quietly when the slave or master is gone.
			if (!slave || !Master)
			{
				return;
			}

			var newCoordinates = slave.position
			                      + Master.position
			                      - OldPosition;

			if ((Position & PositionMode.X) == 0)
			{
				newCoordinates.x = slave.position.x;
			}

			if ((Position & PositionMode.Y) == 0)
			{
				newCoordinates.y = slave.position.y;
			}

			if ((Position & PositionMode.Z) == 0)
			{
				newCoordinates.z = slave.position.z;
			}

			slave.position = newCoordinates;
		}

		protected override void SetOldValues()
		{
			if (!Master)
			{
				return;
			}

			OldPosition = Master.position;
			OldRotation = Master.eulerAngles;
			OldScale    = Master.localScale;
		}
	}
}
