using System.Collections;
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class ResetPositionOnEnable : MonoBehaviour
    {
        [System.NonSerialized] private UIScrollView _scrollView;

        public void Awake()
        {
            _scrollView = GetComponent<UIScrollView>();
            // Falls back to ScrollView when no UIScrollView is found on the object. Unity's
            // overloaded null check is used because a failed lookup may return a placeholder
            // object in the editor.
            if (_scrollView == null) _scrollView = GetComponent<ScrollView>();

            if (_scrollView == null)
            {
                throw new System.NullReferenceException("ResetPositionOnEnable: Cant find UIScrollView on GameObject");
            }
        }

        public void Start()
        {
            // otherwise NGUI does not drag ScrollView by mouse instantly
            if (_scrollView != null)
            {
                _scrollView.ResetPosition();
            }
        }

        public void OnEnable()
        {
            if (_scrollView == null) return;

            StartCoroutine(ResetPosition());
        }

        /// <summary>
        /// Waits until the end of the frame so the contents have been laid out before the position
        /// is reset.
        /// </summary>
        private IEnumerator ResetPosition()
        {
            yield return new WaitForEndOfFrame();
            _scrollView.ResetPosition();
        }
    }
}
