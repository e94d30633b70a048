/*
 * Sizes a camera's viewport rect to the vertical band that a crop rect occupies inside its root
 * UIPanel, so the camera renders only into that strip. Exec turns the crop's bottom and height
 * into fractions of the panel height, writes them to Camera.rect, and can adjust orthographic
 * size. The Execute setting picks which Unity callback runs Exec; Custom leaves it to callers such
 * as EndAnimation or CameraScrollController. OnExecute listeners are notified after each run that
 * gets past the accessibility check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Views.Base.Common.Animations;

using UnityEngine;


namespace Assets.Views.NGUI.Controls {

    /*===========================================================================*/
    public class CameraToWidgetResizer : MonoBehaviour, IAnimationFormHandler {

		#region Enums

        /// <summary>
        /// Each member except Custom matches one check in Awake, Start, OnEnable, Update or
        /// LateUpdate. Custom matches none of them.
        /// </summary>
        public enum ExecuteOn {
            OnAwake,
            OnStart,
            OnEnable,
            OnUpdate,
            OnLateUpdate,
            WaitForEndOfFrameOnStart,
            WaitForEndOfFrameOnEnable,
			Custom
        }

		#endregion

		#region Fields

        public UnityEngine.Camera Camera;
        public UIRect CropRect;
        public ExecuteOn Execute = ExecuteOn.Custom;
        
        /// <summary>
        /// Автоматическая компенсация размера камеры при подлезании камеры под панель
        /// и выпирании камеры выше панели
        /// </summary>
        public bool CompensateScale = true;

        /// <summary>
        /// Виджет, якоря которого будут обновлены после ресайза камеры
        /// </summary>
        public UIWidget ResetWidgetAfterExecution;


        /// <summary>
        /// Rewritten by each Exec call. True when no crop rect or root panel was found, in which
        /// case that call changed nothing.
        /// </summary>
        public bool IsInaccessible;
        /// <summary>
        /// Reference frame for the viewport fractions. If it is unassigned, Exec fills it from the
        /// UIPanel on the crop rect's root.
        /// </summary>
        public UIRect RootRect;

		private event Action OnExecuteEvent;

		#endregion

		#region Interface

		[UnityEngine.ContextMenu("Execute")]
        public void Exec() {
            // RootRect is resolved once and then cached. A missing crop rect, or a root without a
            // UIPanel, marks the resizer inaccessible.
            IsInaccessible = !CropRect || !(RootRect ?? (RootRect = CropRect.root.GetComponent<UIPanel>()));
            if (IsInaccessible) {
                return;
            }

            var uiCamera = Camera.GetComponent<UICamera>();
            if (uiCamera) {
                uiCamera.enabled = true;
            }

            float panelBottom = RootRect.worldCorners[0].y;
            float panelTop = RootRect.worldCorners[1].y;
            float panelHeight = panelTop - panelBottom;

            float cropRectBottom = CropRect.worldCorners[0].y;
            float cropRectTop = CropRect.worldCorners[1].y;
            float cropRectHeight = cropRectTop - cropRectBottom;

            // The crop bottom is measured from the panel bottom, and dividing by the panel height
            // gives a viewport fraction. For example, a panel from 0 to 10 and a crop from 2 to 7
            // give rect y 0.2 and height 0.5.
            float diffHeight = cropRectBottom - panelBottom;

            var relativeBottom = diffHeight / panelHeight;
			var relativeHeight = cropRectHeight / panelHeight;

			Camera.orthographic = true;
            Camera.rect = new Rect(0.0f, relativeBottom, 1.0f, relativeHeight);

            // When the rect extends outside 0..1, the overhanging fraction is subtracted from the
            // orthographic size. An overhang at the bottom is checked first, so only one side is
            // compensated. For example, y -0.1 and height 0.8 give size 0.7.
            if (CompensateScale) {
                var uvRect = Camera.rect;
                bool bottomUnder = uvRect.y < 0;
                bool topOver = uvRect.y + uvRect.height > 1;
                float compensated = 0.0f;
                if (bottomUnder) {
                    compensated = Mathf.Abs(uvRect.y);
                }
                else if (topOver) {
                    compensated = uvRect.y + uvRect.height - 1.0f;
                }
                Camera.orthographicSize = relativeHeight - compensated;
            }

            if (ResetWidgetAfterExecution) {
                ResetWidgetAfterExecution.UpdateAnchors();
            }

			if(OnExecuteEvent != null) {
				OnExecuteEvent();
			}
        }

		#endregion

        #region MonoBehaviour

        protected virtual void Awake() {
            if (Execute == ExecuteOn.OnAwake) {
                Exec();
            }
        }

        /// <summary>
        /// Start is a coroutine so that the end-of-frame option can wait before measuring. Every
        /// other Execute value ends it at once.
        /// </summary>
        protected virtual IEnumerator Start() {
            switch (Execute) {
                case ExecuteOn.WaitForEndOfFrameOnStart:
                    yield return new WaitForEndOfFrame();
                    Exec();
                    break;
                case ExecuteOn.OnStart:
                    Exec();
                    break;
            }
            yield break;
        }

        protected virtual void OnEnable() {
            switch (Execute) {
                case ExecuteOn.OnEnable:
                    Exec();
                    break;
                case ExecuteOn.WaitForEndOfFrameOnEnable:
                    StartCoroutine("WaitForEndOfFrameOnEnable");
                    break;
            }
        }

        protected IEnumerator WaitForEndOfFrameOnEnable() {
            yield return new WaitForEndOfFrame();
            Exec();
        }

        protected void Update() {
            if (Execute == ExecuteOn.OnUpdate) {
                Exec();
            }
        }

        protected void LateUpdate() {
            if (Execute == ExecuteOn.OnLateUpdate) {
                Exec();
            }
        }

        #endregion

        #region IAnimationFormHandler implementation

        /// <summary>
        /// Hides the dependent widget during the animation. EndAnimation runs Exec, which updates
        /// that widget's anchors, before showing it again.
        /// </summary>
        public void StartAnimation() {
            if (ResetWidgetAfterExecution) {
                ResetWidgetAfterExecution.alpha = 0.0f;
            }
        }

        public void EndAnimation() {
            Exec();
            if (ResetWidgetAfterExecution) {
                ResetWidgetAfterExecution.alpha = 1.0f;
            }
        }

        #endregion

		#region Events

		/// <summary>
		/// Public wrapper over the private event: outside code can subscribe and unsubscribe, while
		/// Exec raises it.
		/// </summary>
		public event Action OnExecute {
			add {
				OnExecuteEvent += value;
			}
			remove {
				OnExecuteEvent -= value;
			}
		}

		#endregion

	}
}
