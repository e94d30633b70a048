/*
 * Eases a transform's rotation toward a target set by the three inspector inputs X, Y and Z, each
 * in the range -1 to 1. Each Update call remaps the axes, scales them by Mul, clamps each axis to
 * Limit degrees, and moves the stored angle a fraction of the remaining gap. The angles are kept
 * as fractions of 90 degrees in currentValue, the only state carried between frames, and are
 * multiplied by 90 when the rotation is applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace Assets.Views.Base.Common.Cameras
{

    public class CameraRotator : MonoBehaviour
    {
        [Range(-1f, 1f)]
        public float X;
        [Range(-1f, 1f)]
        public float Y;
        [Range(-1f, 1f)]
        public float Z;

        public Vector3 Mul = new Vector3(1, 1, 1);
        public Vector3 Limit = new Vector3(45, 45, 45);

        [Range(0f, 1f)]
        public float Speed = 0.1f;

        [Range(0f, 0.005f)]
        public List<float> MinDecrement = new List<float>()
        {0.0005f, 0.001f, 0.0005f};

        /// <summary>
        /// Holds the last applied angle in units of 90 degrees, so 0.5 means 45 degrees; it starts
        /// at zero.
        /// </summary>
        private Vector3 currentValue;





        private void Update()
        {
            Vector3 axisDif = new Vector3(X, Y, Z);

            Vector3 currentAngle = currentValue;

            // The axes are swapped before rotating: input Z drives the X rotation, negated X
            // drives Y, and Y drives Z.
            float x = axisDif.z*Mul.x;
            float y = -axisDif.x*Mul.y;
            float z = axisDif.y*Mul.z;


            // Values past the limit are replaced by the limit with the input's sign; for example Z
            // = 0.8 with Limit.x = 45 gives 72 degrees, which is clamped to 0.5.
            Vector3 rotationAngle = new Vector3
                (
                Math.Abs(x * 90) < Limit.x ? x : Limit.x / 90 * (x < 0 ? -1 : 1),
                Math.Abs(y * 90) < Limit.y ? y : Limit.y / 90 * (y < 0 ? -1 : 1),
                Math.Abs(z * 90) < Limit.z ? z : Limit.z / 90 * (z < 0 ? -1 : 1)
                );

            Vector3 rotationAngleDif = new Vector3 
                (
                rotationAngle.x - currentAngle.x, 
                rotationAngle.y - currentAngle.y, 
                rotationAngle.z - currentAngle.z
                );

            Vector3 rotationVel = new Vector3(rotationAngleDif.x * Speed, rotationAngleDif.y * Speed, rotationAngleDif.z * Speed);

            // A step smaller than MinDecrement is raised to MinDecrement with the same sign, so
            // the easing still finishes; a step of exactly zero takes the positive sign.
            Vector3 MaxedVel = new Vector3(
                Math.Abs(rotationVel.x) < MinDecrement[0] ? MinDecrement[0] * (rotationVel.x < 0 ? -1 : 1) : rotationVel.x,
                Math.Abs(rotationVel.y) < MinDecrement[1] ? MinDecrement[1] * (rotationVel.y < 0 ? -1 : 1) : rotationVel.y,
                Math.Abs(rotationVel.z) < MinDecrement[2] ? MinDecrement[2] * (rotationVel.z < 0 ? -1 : 1) : rotationVel.z
                );

            // If this step would reach or pass the target, the result snaps to the target; for
            // example current 0.4995 and target 0.5 give a step of 0.00005, which is raised to
            // 0.0005 and lands on 0.5.
            float newRotationX = (currentAngle.x <= rotationAngle.x && currentAngle.x + MaxedVel.x >= rotationAngle.x || currentAngle.x >= rotationAngle.x && currentAngle.x + MaxedVel.x <= rotationAngle.x ? rotationAngle.x : currentAngle.x + MaxedVel.x);
            float newRotationY = (currentAngle.y <= rotationAngle.y && currentAngle.y + MaxedVel.y >= rotationAngle.y || currentAngle.y >= rotationAngle.y && currentAngle.y + MaxedVel.y <= rotationAngle.y ? rotationAngle.y : currentAngle.y + MaxedVel.y);
            float newRotationZ = (currentAngle.z <= rotationAngle.z && currentAngle.z + MaxedVel.z >= rotationAngle.z || currentAngle.z >= rotationAngle.z && currentAngle.z + MaxedVel.z <= rotationAngle.z ? rotationAngle.z : currentAngle.z + MaxedVel.z);

            currentValue = new Vector3(newRotationX, newRotationY, newRotationZ);
            // The step is applied once per Update with no frame-time scaling.
            transform.rotation = Quaternion.Euler(newRotationX * 90, newRotationY * 90, newRotationZ * 90);

        }



    }

}
