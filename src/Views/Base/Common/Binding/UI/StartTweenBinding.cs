/*
 * Plays a tweener forward whenever a bound boolean becomes true. Bind resolves the main Path to a
 * Property<bool> and subscribes to it, and can also resolve PlayImmediately to a second flag. When
 * that second flag is false, the tween's duration is set to zero so it jumps straight to its end.
 * Playback starts one frame after the change, via a coroutine.
 */
using System.Collections;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Binding/Start Tween Binding")]
    public class StartTweenBinding : NguiBinding
    {
        public BindingPath PlayImmediately;
        public UITweener Tweener;
        private Property<bool> _property;
        private Property<bool> _playAnimation;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref PlayImmediately);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
                return;

            if (!PropertiesHelper.TryGetProperty(property, out _property))
                return;
            // The subscription happens only after the property is confirmed to be a bool property,
            // so OnChange can read _property.Value.
            property.OnChange += OnChange;

            if (PlayImmediately == null || PlayImmediately.Empty)
                return;

            var propertyAnm = FindProperty(PlayImmediately);
            if (propertyAnm == null)
                return;

            // A failed conversion leaves _playAnimation null, and the tween then plays with its
            // normal duration.
            PropertiesHelper.TryGetProperty(propertyAnm, out _playAnimation);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _playAnimation = null;
        }

        protected override void OnChange()
        {
            // A change to false does nothing; the tween is not played backwards.
            if (!_property.Value) return;
            StartCoroutine(StartAnimation());
        }

        private IEnumerator StartAnimation()
        {
            yield return null;
            if (_playAnimation != null && !_playAnimation.Value)
            {
                // The duration stays zero on this tweener afterwards, so later plays are instant
                // too.
                Tweener.duration = 0;
            }
            Tweener.PlayForward();
        }
    }
}
