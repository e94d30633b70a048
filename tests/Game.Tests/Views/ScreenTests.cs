/*
 * One test starts the Start example as its own process with a list of screens to open, then
 * matches each screen's line in the process output. The others drive FormControllerImpl directly
 * inside the main scene, using an animation controller that finishes each transition inside the
 * call and a minimal form with animation turned on. Because FormsController.EnableFormAnimation is
 * static, it is saved and restored around that test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// Forms and popups open through AppViewModel.Forms / AppViewModel.Popups from the main scene,
    /// their views bound to a context filled from the signed-in model. The start example runs the whole
    /// start chain against the server stand-in and opens them as the game does.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void FormsAndPopupsOpenWithTheirContextFromTheMainScene()
        {
            // The same strings are passed to --open and then matched in the output.
            var screens = new[] { "FormType.MailForm", "FormType.UnitShopForm", "FormType.BlackMarketForm", "FormType.EmbassyForm", "FormType.CommandCenter", "PopupType.ServerSelectionPopup" };
            var start = Process.Start(new ProcessStartInfo("dotnet",
                Path.Combine(Main.Root, "example/Start/bin/Debug/net10.0/Start.dll") + " --first-launch --new-game --seconds 120 --open " + string.Join(",", screens))
                { RedirectStandardOutput = true });
            // The output is read to its end before WaitForExit, so the process cannot block on a
            // full output pipe.
            var output = start.StandardOutput.ReadToEnd();
            start.WaitForExit();
            foreach (var screen in screens)
                Assert.Matches("\\[Start\\] " + screen + " opened with \\w+Context", output);
        }

        /// <summary>An animation controller that ends each transition inside the call.</summary>
        private class InstantAnimation : MonoBehaviour, IAnimationFormController
        {
            /// <summary>
            /// The callback runs before the method returns, so the controller's end-of-animation
            /// steps run inside OpenForm.
            /// </summary>
            public void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened) { onOpened(); }
            public void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed) { onClosed(); }
            public void SetClickActive(bool active) { }
        }

        private class AnimatedForm : IAnimatedForm
        {
            public FormType Type { get { return FormType.MailForm; } }
            public bool IsOpened { get; private set; }
            public object CurrentContextState { get { return null; } }
            /// <summary>
            /// True, so the controller takes its animation path for this form.
            /// </summary>
            public bool UseAnimation { get { return true; } }
            /// <summary>
            /// Settable so the controller can mark the form as animating and clear that mark
            /// afterwards.
            /// </summary>
            public FormAnimationStates AnimatingState { get; set; }
            public void Open(object state) { IsOpened = true; }
            public void Close() { IsOpened = false; }
        }

        [Fact]
        public void FormWhoseAnimationEndsAtOnceIsLeftIdleAfterOpeningAndClosing()
        {
            Main.Run(() => Screens.InMainScene(() =>
            {
                AppViewModel.Layers.Show(LayerId.Forms);
                var animation = new GameObject("animation");
                animation.transform.parent = AppViewModel.Layers.GetLayerRoot(LayerId.Forms).transform;
                // Placed under the forms layer's root, the layer set that the controller is given.
                animation.AddComponent<InstantAnimation>();
                var enabled = FormsController.EnableFormAnimation;
                // The flag is static; its old value is kept and put back in the finally block.
                FormsController.EnableFormAnimation = true;
                try
                {
                    var controller = new FormControllerImpl(AppViewModel.Layers);
                    var form = new AnimatedForm();
                    controller.OpenForm(form, FormOpenMethod.Clean, null);
                    // None and not animating right after the call, because the animation ended
                    // inside it.
                    Assert.Equal(FormAnimationStates.None, form.AnimatingState);
                    Assert.False(controller.Animating.Value);
                    controller.CloseForm(form, FormOpenMethod.Clean);
                    Assert.Equal(FormAnimationStates.None, form.AnimatingState);
                    Assert.False(controller.Animating.Value);
                }
                finally
                {
                    FormsController.EnableFormAnimation = enabled;
                    UnityEngine.Object.DestroyImmediate(animation);
                }
            }));
        }
    }
}
