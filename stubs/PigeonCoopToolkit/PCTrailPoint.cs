// Stands in for PCTrailPoint of the PigeonCoop Toolkit trail effects package: one point of a trail, with its position, updated once a frame.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class PCTrailPoint
    {
        public Vector3 Position;

        /// <summary>
        /// Called once a frame with the frame's time; a derived point moves itself here.
        /// </summary>
        public virtual void Update(float deltaTime)
        {
        }
    }
}
