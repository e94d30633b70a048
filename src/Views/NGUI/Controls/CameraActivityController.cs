/*
 * Turns the attached camera on and off in step with an ActivitySubscriber's enabled and disabled
 * events, with the option to invert them. Awake sets the first state from StartActivityState.
 * OnEnable and OnDisable attach and detach the donor handlers, so only an enabled controller
 * reacts.
 */
namespace Assets.Views.NGUI.Controls {

	/*===========================================================================*/
	[UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
    public class CameraActivityController : UnityEngine.MonoBehaviour {

		#region Fields

		public Base.Common.ActivitySubscriber ActivityDonor;
		public bool Invert;
		public bool StartActivityState;

		private UnityEngine.Camera _camera;

		#endregion

		#region MonoBehaviour

		public void OnEnable() {
			// Covers OnEnable running while the cached camera is still unset.
			if (!_camera) {
				_camera = GetComponent<UnityEngine.Camera>();
			}

			if(ActivityDonor) {
				ActivityDonor.OnEnabled += OnDonorEnabled;
				ActivityDonor.OnDisabled += OnDonorDisabled;
			}
		}

		public void OnDisable() {
			if(ActivityDonor) {
				ActivityDonor.OnEnabled -= OnDonorEnabled;
				ActivityDonor.OnDisabled -= OnDonorDisabled;
			}
		}

		public void Awake() {
			_camera = GetComponent<UnityEngine.Camera>();
			if(_camera) {
				_camera.enabled = StartActivityState;
			}
		}

		#endregion

        #region Events

        private void OnDonorEnabled() {
			SetActivity(true);
		}

		private void OnDonorDisabled() {
			SetActivity(false);
		}

		#endregion

		#region Protected

		protected virtual void SetActivity(bool activity) {
			if(_camera) {
				// XOR with Invert: when Invert is set, an active donor turns the camera off and an
				// inactive one turns it on.
				_camera.enabled = (activity ^ Invert);
			}
		}

		#endregion

	}
}
