/*
 * Runs open and close animations for a form according to its open method, calls a callback when
 * each finishes, and toggles whether clicks are active.
 */
using System;


namespace Assets.ViewModel.Base.Common.Navigation 
{
    public interface IAnimationFormController
    {
        void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened);
        void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed);
        void SetClickActive(bool active);
    }
}
