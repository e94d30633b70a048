/*
 * Plays a video whose value is read through a TextPropertiesHelper from the bound property when
 * OnClick runs. The Loaders objects are switched on for the start and switched back in the
 * callback passed to AppView.Video.PlayYoutubeVideo. Bind sets the helper's getter and subscribes
 * OnChange only when the helper accepts the property; Unbind clears the getter.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding
{
    public class YoutubeVideoBinding : NguiBinding
    {
        /// <summary>
        /// Disable or enable objects on BeforePlay
        /// </summary>
        public List<Loader> Loaders;

        private Property _property;
        private readonly TextPropertiesHelper _helper = new TextPropertiesHelper();

        protected override void Bind()
        {
            this._property = FindProperty(this.Path);

            if (this._property == null)
            {
                return;
            }

            if (!this._helper.UpdateGetter(this._property))
            {
                return;
            }

            this._property.OnChange += this.OnChange;
        }

        protected override void Unbind()
        {
            if (this._property == null)
            {
                return;
            }

            this.Unsubscribe(ref this._property);
            this._property = null;
            this._helper.UpdateGetter(null);
        }

        protected virtual void OnClick()
        {
            this.ProcessLoaders(true);

            // The callback passed here restores the loaders when it is invoked.
            AppView.Video.PlayYoutubeVideo(this, this._helper.GetValue(), () => this.ProcessLoaders(false));
        }

        protected virtual void ProcessLoaders(bool activate)
        {
            // A null or empty list leaves nothing to switch.
            if (this.Loaders == null || this.Loaders.Count == 0)
            {
                return;
            }

            foreach(var loader in this.Loaders)
            {
                // XOR with IsInverted: activate true shows normal loaders and hides inverted ones,
                // and false reverses both.
                loader.Target.SetActive(activate ^ loader.IsInverted);
            }   
        }

        [Serializable]
        public class Loader
        {
            public bool IsInverted;

            public GameObject Target;
        }
    }
}
