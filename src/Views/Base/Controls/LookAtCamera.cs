/*
 * Copies a named camera's rotation onto this object every frame, so the object stays turned the
 * same way as that camera.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class LookAtCamera : MonoBehaviour
    {
        #region Public
        public Camera Target;
        public string WorldCameraName;
        #endregion

        protected void Start()
        {
            // Overwrites any Target set in the inspector, with null when no camera in the list has
            // that name.
            Target = System.Linq.Enumerable.FirstOrDefault(Camera.allCameras, camera => camera.name == WorldCameraName);
        }

        protected void Update()
        {
            if (!Target)
            {
                return;   
            }

            var gyro = Target.transform.eulerAngles;
            transform.eulerAngles = gyro;
        }
    }

}
