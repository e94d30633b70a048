/*
 * Plays a video whose reference is the text value of the property at Path, switching listed
 * GameObjects while it runs. OnClick activates the loaders and passes the string to
 * AppView.Video.PlayYoutubeVideo. Both callbacks given to that call switch the loaders back.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.Base.Common.Bindings
{
    public class YoutubeVideoBinding : Core.Binding
    {
        [Serializable]
        public class Loader
        {
            /// <summary>
            /// When set, the Target is hidden during playback and shown afterwards, instead of the
            /// reverse.
            /// </summary>
            public bool IsInverted;
            public UnityEngine.GameObject Target;
        }

        public List<Loader> Loaders;

        private readonly TextPropertiesHelper _helper = new TextPropertiesHelper();
        private Property _property;

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property == null)
                return;
            // Without a getter the property isn't subscribed to.
            if (!_helper.UpdateGetter(_property))
                return;
            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            if (_property == null)
                return;

            Unsubscribe(ref _property);
            _property = null;
            _helper.UpdateGetter(null);
        }

        protected virtual void OnClick()
        {
            ProcessLoaders(true);
            AppView.Video.PlayYoutubeVideo(this, _helper.GetValue(), () => ProcessLoaders(false), () => ProcessLoaders(false));
        }

        protected virtual void ProcessLoaders(bool activate)
        {
            if (Loaders == null || Loaders.Count == 0)
                return;

            // Example: activate true turns non-inverted targets on and inverted ones off; false
            // does the opposite.
            foreach (var loader in Loaders)
                loader.Target.SetActive(activate
                    ? loader.IsInverted == false
                    : loader.IsInverted == true);
        }
    }
}
