/*
 * Delays the base module load while the app is playing and AppView is not yet initialized, loading
 * when IsInited changes; otherwise it loads at once.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Managing {
    public class EarlyModuleLoader:ModuleLoader {
        protected override void Load() {            
            if (Application.isPlaying && !AppView.IsInited) {
                AppView.IsInited.OnChange += PostponedLoad;
            } else {
                base.Load();
            }
        }

        private void PostponedLoad() {
            // Unsubscribing first makes the postponed load run once; OnDestroy also unsubscribes
            // in case it never fired.
            AppView.IsInited.OnChange -= PostponedLoad;
            base.Load();
        }

        protected void OnDestroy() {
            AppView.IsInited.OnChange -= PostponedLoad;
        }
    }
}
