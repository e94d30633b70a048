/*
 * Persistent singleton that drives AudioMixer exposed volume parameters through one TweenMixer per
 * parameter. Sound and music come from the main scene context once it is initialized, and from
 * local settings before that. An open form chain lowers the environment volume to the mid value,
 * and the audio state keeps only the matching place groups at max. AudioStateChanged recomputes
 * these, and setters and CheckStateChangings reapply tweens only on change. ConnectSource and
 * PlaceSound calls made before the instance exists are queued and replayed in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.MainScene;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Views.Base.Sound
{
    public class SoundMixerManager : MonoBehaviour
    {
        /// <summary>
        /// Chosen in AudioStateChanged from the current scene and the context's SectorActive.
        /// </summary>
        public enum AudioState
        {
            Sector,
            Map,
            Battle
        }

        /// <summary>
        /// ExecutePlaceChanging sets VolumeParamName to the max value when State matches
        /// SoundState, and to the min value otherwise.
        /// </summary>
        [Serializable]
        public class PlaceConnection
        {
            public AudioState State;
            public string VolumeParamName;
        }

        /// <summary>
        /// One tween per parameter name, reused, so a new target replaces the running tween instead
        /// of adding another.
        /// </summary>
        private static readonly Dictionary<string, TweenMixer> Tweeners = new Dictionary<string, TweenMixer>();

        /// <summary>
        /// Keyed by group name, so only the last source queued for a name gets connected.
        /// </summary>
        private static readonly Dictionary<string, AudioSource> PostponedConnections = new Dictionary<string, AudioSource>();
        private static readonly List<SoundAsset> PostponedPlacings = new List<SoundAsset>();
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Min mutes, Mid is used for the environment while a form is open, and Max is full volume.
        /// </summary>
        public float VolumeMinValue = -80f;
        public float VolumeMidValue = -10f;
        public float VolumeMaxValue = 0f;
        public AudioMixer SoundMixer;
        public List<PlaceConnection> MusicPlaceGroups;
        public List<PlaceConnection> EnvironmentPlaceGroups;

        public string MusicVolumeParam;
        public string SoundVolumeParam;
        public string EnvVolumeParam;
        public string UiVolumeParam;
        public float TransitionTime = 1f;

        public static SoundMixerManager Instance { get; private set; }

        public static bool SoundEnalbed
        {
            get
            {
                // Before initialization, any local setting except Disabled counts as enabled.
                return AppViewModel.MainScene.IsInitialized ? GetIsSoundEnabled() : Model.Base.AppModel.Settings.SoundEnabledLocal != SettingState.Disabled;
            }
        }

        public static bool MusicEnalbed
        {
            get
            {
                return AppViewModel.MainScene.IsInitialized ? GetIsMusicEnabled() : Model.Base.AppModel.Settings.MusicEnabledLocal != SettingState.Disabled;
            }
        }

        private static AudioState _soundState;
        public static AudioState SoundState
        {
            get
            {
                return _soundState;
            }
            set
            {
                // Equal values return early, so only real changes reapply place volumes.
                if (_soundState == value)
                {
                    return;
                }

                _soundState = value;
                ExecutePlaceChanging();
            }
        }

        private static bool _formOpened;
        public static bool FormOpened
        {
            get
            {
                return _formOpened;
            }
            set
            {
                if (_formOpened == value)
                {
                    return;
                }

                _formOpened = value;
                ExecuteGlobalStateChange();
            }
        }

        /// <summary>
        /// While true, TryGetContext returns null without registering another load callback.
        /// </summary>
        private static bool _waitingForMainSceneContext;
        private static bool _subscribtionPostponed;
        /// <summary>
        /// Last applied enable states, which CheckStateChangings compares against.
        /// </summary>
        private static bool _pastSoundEnabledState;
        private static bool _pastMusicEnabledState;
        private static MainSceneContext _savedMainSceneContext;

        protected void Awake()
        {
            // A later copy is destroyed at once, and only the first instance survives scene loads.
            if(Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(this);

            // OnEnable also runs after every scene load, so the state is re-evaluated per scene.
            AppViewModel.OnSceneLoaded += OnEnable;
            AppViewModel.Forms.FormsChainOpened.OnChange += AudioStateChanged;
        }

        protected void OnEnable()
        {
            if(!Instance)
            {
                return;
            }

            // Reset so TryGetContext may request the context again.
            _waitingForMainSceneContext = false;

            var context = TryGetContext();
            if (context != null)
            {
                Subscribe(context);
            }

            // Both apply calls follow explicitly, because the setters skip unchanged values and
            // would otherwise leave the tweens untouched.
            AudioStateChanged();
            ExecutePlaceChanging();
            ExecuteGlobalStateChange();
        }


        protected void OnDisable()
        {
            Unsubscribe();
        }

        private static MainSceneContext TryGetContext()
        {
            if (_waitingForMainSceneContext)
            {
                return null;
            }

            // On a miss, OnMainSceneContextLoaded is passed as the callback and further requests
            // are blocked.
            MainSceneContext context = (MainSceneContext) AppViewModel.MainScene.TryGetContext(OnMainSceneContextLoaded);
            if(context == null)
            {
                _waitingForMainSceneContext = true;
                return null;
            }

            return context;
        }

        private static void OnMainSceneContextLoaded()
        {
            Subscribe(AppViewModel.MainScene.Context);
            _waitingForMainSceneContext = false;

            // Saved before AudioStateChanged, so its CheckStateChangings sees no enable change.
            // Tweens are reapplied here only through the FormOpened or SoundState setters.
            SavePastSoundState();
            AudioStateChanged();
        }

        private static void Subscribe(MainSceneContext cx)
        {
            // Kept so Unsubscribe can detach from the same context.
            _savedMainSceneContext = cx;
            cx.IsMusicEnabled.OnChange += AudioStateChanged;
            cx.IsSoundEnabled.OnChange += AudioStateChanged;

            cx.SectorActive.OnChange += AudioStateChanged;
        }

        protected void Unsubscribe()
        {
            if(_savedMainSceneContext == null)
            {
                return;
            }

            _savedMainSceneContext.IsMusicEnabled.OnChange -= AudioStateChanged;
            _savedMainSceneContext.IsSoundEnabled.OnChange -= AudioStateChanged;

            _savedMainSceneContext.SectorActive.OnChange -= AudioStateChanged;
            _savedMainSceneContext = null;
        }

        private static void AudioStateChanged()
        {
            // The form flag is set first, and its setter may already retween the environment
            // volume.
            FormOpened = AppViewModel.Forms.FormsChainOpened.Value;

            // In any other scene, SoundState keeps its previous value.
            if (AppViewModel.CurrentScene == SceneId.Main ||AppViewModel.CurrentScene == SceneId.MainSync)
            {
                MainSceneContext context;
                // No callback is passed here, and without a context the state is left unchanged.
                if ((context = AppViewModel.MainScene.TryGetContext(null)) != null)
                {
                    SoundState = context.SectorActive ? AudioState.Sector : AudioState.Map;
                }
            }
            else if (AppViewModel.CurrentScene == SceneId.BattleGround)
            {
                SoundState = AudioState.Battle;
            }

            CheckStateChangings();
        }

        private static void CheckStateChangings()
        {
            // Reapplies only when music or sound enablement differs from the saved values.
            if(MusicEnalbed == _pastMusicEnabledState && SoundEnalbed == _pastSoundEnabledState)
            {
                return;
            }

            SavePastSoundState();
            ExecuteGlobalStateChange();
            ExecutePlaceChanging();
        }

        private static void SavePastSoundState()
        {
            _pastSoundEnabledState = SoundEnalbed;
            _pastMusicEnabledState = MusicEnalbed;
        }

        private static bool GetIsSoundEnabled()
        {
            // No context counts as disabled.
            var context = TryGetContext();
            return context != null && context.IsSoundEnabled.Value;
        }

        private static bool GetIsMusicEnabled()
        {
            var context = TryGetContext();
            return context != null && context.IsMusicEnabled.Value;
        }

        public static void ExecuteGlobalStateChange()
        {
            if(!Instance)
            {
                return;
            }

            // Sound and music are set to Min when disabled and Max otherwise. Environment is Max
            // normally and Mid while a form is open, for example -10 with the defaults.
            TweenParam(Instance.SoundVolumeParam, !SoundMixerManager.SoundEnalbed ? Instance.VolumeMinValue : Instance.VolumeMaxValue);
            TweenParam(Instance.EnvVolumeParam, !SoundMixerManager.FormOpened ? Instance.VolumeMaxValue : Instance.VolumeMidValue);
            TweenParam(Instance.MusicVolumeParam, !MusicEnalbed ? Instance.VolumeMinValue : Instance.VolumeMaxValue);
        }

        public static void ExecutePlaceChanging()
        {
            if(!Instance)
            {
                return;
            }
            
            // Place groups change only while their category is enabled. With state Map and the
            // defaults, a Map group goes to 0 and a Sector group goes to -80.
            if (SoundEnalbed)
            {
                foreach (var placeConnection in Instance.EnvironmentPlaceGroups)
                {
                    TweenParam(placeConnection.VolumeParamName, SoundState != placeConnection.State ? Instance.VolumeMinValue : Instance.VolumeMaxValue);
                }
            }

            if (MusicEnalbed)
            {
                foreach (var placeConnection in Instance.MusicPlaceGroups)
                {
                    TweenParam(placeConnection.VolumeParamName, SoundState != placeConnection.State ? Instance.VolumeMinValue : Instance.VolumeMaxValue);
                }
            }
        }

        private static void TweenParam(string paramName, float value)
        {
            TweenMixer tween;
            if (!Tweeners.TryGetValue(paramName, out tween))
            {
                tween = Instance.gameObject.AddComponent<TweenMixer>();
                Tweeners.Add(paramName, tween);
            }

            tween.ExposedParameter = paramName;
            tween.Mixer = Instance.SoundMixer;
            // The tween starts from the mixer's current value when TweenMixer.OnEnable or Play
            // reads it, so retargeting does not jump.
            tween.FromCurrent = true;
            tween.To = value;
            tween.duration = Instance.TransitionTime;
            tween.ResetOnEnable = true;
            tween.enabled = true;
        }

        private void CheckConnectionsAndPlacings()
        {
            var connections = PostponedConnections;
            // Entries with an empty name or a destroyed source are skipped.
            foreach (var pair in connections.Where((pair, i) => !string.IsNullOrEmpty(pair.Key) && pair.Value))
            {
                SoundMixerManager.ConnectSource(pair.Key, pair.Value);
            }

            foreach (var instance in PostponedPlacings)
            {
                SoundMixerManager.PlaceSound(instance);
            }
        }

        protected void Start()
        {

            // Runs after Awake has set Instance, so the replayed calls take the direct path.
            CheckConnectionsAndPlacings();
        }


        public static void ConnectSource(string clip, AudioSource source)
        {
            // A source that already has an output group is left as is, and nothing is queued for
            // it.
            if(source.outputAudioMixerGroup)
            {
                return;
            }

            if(!Instance)
            {
                PostponedConnections[clip] = source;
                return;
            }

            // FindMatchingGroups matches by sub-path, so one name can return several groups.
            AudioMixerGroup[] groups = Instance.SoundMixer.FindMatchingGroups(clip);
            if(groups.Length == 0)
            {
                Log.Warn("Warning! There are no group in mixer for clip: " + clip);
                return;
            }

            if(groups.Length > 1)
            {
                // With several matches only groups whose name equals the requested name are kept,
                // if there are any.
                var exactGroups = groups.Where(group => group.name == clip).ToArray();
                // Exact-name matches are kept only if there are any, so a request for A that
                // matches groups A and A2 keeps only A.
                if (exactGroups.Length > 0)
                {
                    groups = exactGroups;
                }
            }

            if(groups.Length > 1)
            {
                Log.Warn("Warning! There are more than 1 group in mixer which could be applied as output group for clip: " + clip);
            }

            // The first remaining group is used, with a warning above when the choice is
            // ambiguous.
            source.outputAudioMixerGroup = groups[0];
        }

        public static void PlaceSound(SoundAsset instance)
        {
            if(!Instance)
            {
                PostponedPlacings.Add(instance);
                return;
            }

            // Parented under the persistent manager, so placed sounds survive scene loads.
            instance.transform.parent = Instance.transform;
        }
    }
}
