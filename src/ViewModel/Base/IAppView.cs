/*
 * App-level view services: three HD mode flags, a scene switch that takes a delay in seconds and a
 * load callback, the bundle manager, and localizer setup from initial key-value pairs.
 */
using System;
using System.Collections.Generic;

using Assets.ViewModel.Base.Common.Bundles;

namespace Assets.ViewModel.Base {
    public interface IAppView {
        bool IsHdModeSupported { get; }
        bool IsHdModeSwitchable { get; }
        bool IsHdModeEnabled { get; }

        void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded);

        IBundleManager Bundles { get; }

        void InitLocalizer(Dictionary<string, string> initialKeysValues);
    }
}
