/*
 * Keeps this object rotated like a named camera. Start picks the first enabled camera whose name
 * equals WorldCameraName, and Update copies that camera's Euler angles every frame.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class LookAtCamera : MonoBehaviour
    {
        public Camera Target;

        public string WorldCameraName;

        protected void Start()
        {
            Target = Camera.allCameras.FirstOrDefault(camera => camera.name == WorldCameraName);
        }

        protected void Update()
        {
            // If no camera matched, Target is null and the rotation is left untouched.
            if (!Target)
                return;
    
            transform.eulerAngles = Target.transform.eulerAngles;
        }
    }
}
