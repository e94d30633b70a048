using System;
using System.Collections;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class ResetPositionOnEnable : MonoBehaviour
    {
        [NonSerialized]
        private UIScrollView _scrollView;

        public void Awake()
        {
            _scrollView = GetComponent<UIScrollView>();
            // Falls back to the project's ScrollView component when no UIScrollView is found
            // directly. Unity's overloaded null check is used, since a failed lookup may return a
            // placeholder object in the editor.
            if (_scrollView == null) _scrollView = GetComponent<ScrollView>();
            if (_scrollView == null)
            {
                // A missing scroll view fails here in Awake, so the later null checks only guard
                // against a null reference.
                throw new NullReferenceException("ResetPositionOnEnable: Cant find UIScrollView on GameObject");
            }
        }

        public void Start()
        {
            if (_scrollView != null)
            {
                _scrollView.ResetPosition();
            }
        }

        public void OnEnable()
        {
            if(_scrollView == null)
                return;
            // Resets on every enable, not only the first.
            StartCoroutine(ResetPosition());
        }

        private IEnumerator ResetPosition()
        {
            // Waits until the end of the frame, so the reset runs after this frame's content and
            // layout updates.
            yield return new WaitForEndOfFrame();
            _scrollView.ResetPosition();
        }
    }
}
