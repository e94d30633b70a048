/*
 * Defines a bundle loader. Initialize and Uninitialize are paired calls, SetLocale picks a
 * culture, and Load reports into a progress event. A float Progress is exposed, and two events
 * carry an Exception argument.
 */
using System;
using System.Globalization;

using Assets.Model.Base.Common;

namespace Assets.ViewModel.Base.Common.Bundles {
    public interface IBundleManager {
        event Action<Exception> RequiredDownloadingStarted;
        event Action<Exception> RequiredLoaded;

        void Initialize();
        void Uninitialize();
        void SetLocale(CultureInfo culture);
        void Load(GlobalEventGameLoadingProgress progressEvent);

        float Progress { get; }
    }
}
