/*
 * Keeps the stack of open screen forms, creates and caches their instances from prefabs, and
 * drives their open and close transitions through FormControllerImpl. Public Open, Close,
 * OpenPrevious and RemovePrevious run on the next frame; the Sync variants change the stack at
 * once and are what those deferred calls execute. Each form type has a primary cached instance,
 * plus a secondary one used while the primary is already open, and loaded prefabs are cached by
 * type. While a scene unloads, open requests are queued by type and replayed once the next scene
 * has loaded. Every stack change updates FormsChainOpened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public class FormManager
    {
        /// <summary>
        /// Base path for lookups: the enum name with underscores turned into slashes is appended,
        /// so a value named A_B loads from Prefabs/Forms/A/B.
        /// </summary>
        private const string PrefabPath = "Prefabs/Forms/";
        
        /// <summary>
        /// While true, a memory warning destroys no cached instance. It is static, so it is shared
        /// by every FormManager, and it defaults to true.
        /// </summary>
        public static bool DisableCache = true;
        
        /// <summary>
        /// One stack or cache entry. State holds the state the form was opened with or, for a form
        /// covered by another, the context state captured at the moment it was covered.
        /// </summary>
        private class FormState
        {
            public IForm Form;
            public object State;
            public GameObject Instance;
        }
        
        private readonly LayerManager _layers;
        private readonly FormControllerImpl _formController;
        
        public readonly BoolProperty FormsChainOpened = new BoolProperty();
        
        /// <summary>
        /// Opened forms from bottom to top; the last entry is the visible form and the one
        /// CurrentForm returns.
        /// </summary>
        private readonly List<FormState> _openedForms = new List<FormState>(); 
        
        /// <summary>
        /// Cache keys are FormType values cast to int.
        /// </summary>
        private readonly Dictionary<int, FormState> _forms = new Dictionary<int, FormState>();
        /// <summary>
        /// Holds a second instance per type, created when a type is opened while its primary
        /// instance is still open, e.g. on top of itself.
        /// </summary>
        private readonly Dictionary<int, FormState> _secondaryForms = new Dictionary<int, FormState>();
        private readonly Dictionary<int, GameObject> _prefabs = new Dictionary<int, GameObject>();
        /// <summary>
        /// Holds requests made while adding is disabled. There is one pending state per type, so a
        /// later request for the same type overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<int, object> _formsQueue = new Dictionary<int, object>();
        
        /// <summary>
        /// Set while a scene unloads and cleared when the next one has loaded.
        /// </summary>
        private bool _formsAddingDisabled;

        private event Action<IFormState> _onFormStateChanged;
        public event Action<IFormState> OnFormStateChanged
        {
            add { _onFormStateChanged += value; }
            remove { _onFormStateChanged -= value; }
        }

        public static IFormPrefabManager PrefabManager { get; set; }
        
        public int FormsCount { get { return _openedForms.Count; } }
        
        public IEnumerable<IFormState> CurrentChain { get { return _openedForms.Select(f => f.Form); } }
        
        public IFormState CurrentForm
        {
            get { return (_openedForms.Count == 0) ? null : _openedForms[_openedForms.Count - 1].Form; }
        }
        
        public IFormState PreviousForm
        {
            get { return (_openedForms.Count <= 1) ? null : _openedForms[_openedForms.Count - 2].Form; }
        }
        
        public FormsController Controller { get { return _formController; } }
        
        /// <summary>
        /// Subscribes to the application's scene and memory events, which drive queueing, cache
        /// resets and cache destruction.
        /// </summary>
        public FormManager(LayerManager layers)
        {
            _layers = layers;
            _formController = new FormControllerImpl(layers);
            
            AppViewModel.OnSceneLoaded += OnSceneLoaded;
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
        }
        
        /// <summary>
        /// While adding is disabled the request goes straight to the queue. Otherwise OpenSync runs
        /// on the next frame, where it checks the flag again.
        /// </summary>
        public void Open(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                _formsQueue[(int)type] = state;
            }
            else
            {
                AppViewModel.CallOnNextFrame<FormType, object>(OpenSync, type, state, "Forms.Open");
            }
        }
        
        public void RemovePrevious()
        {
            AppViewModel.CallOnNextFrame(RemovePreviousSync, "Forms.RemovePrevious");
        }
        
        public void OpenPrevious()
        {
            AppViewModel.CallOnNextFrame(OpenPreviousSync, "Forms.OpenPrevious");
        }
        
        public void Close()
        {
            AppViewModel.CallOnNextFrame(CloseSync, "Forms.Close");
        }

        /// <summary>
        /// Validates the request, takes a cached or new instance and pushes it. The first form
        /// opens with the Clean method; otherwise the current top closes as NextPage and the new
        /// form opens as NextPage. The forms layer is detached for the covered form before it is
        /// attached for the new one.
        /// </summary>
        public void OpenSync(FormType type, object state = null)
        {
            if (_formsAddingDisabled)
            {
                _formsQueue[(int)type] = state;
                return;
            }
            
            if (!FormManagerExtensions.ValidateFormOpening(type, state)) return;
            var form = FetchForm(type);
            form.State = state;
            if (_openedForms.Count == 0)
            {
                _openedForms.Add(form);
                _formController.OpenForm(form.Form, FormOpenMethod.Clean, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }
            else
            {
                var idx = _openedForms.Count - 1;
                var last = _openedForms[idx];
                // The covered form's entry is replaced by a copy carrying its current context
                // state, so OpenPreviousSync can reopen it as it was. The cached entry in _forms
                // keeps its own State.
                _openedForms[idx] = new FormState { Form = last.Form, State = last.Form.CurrentContextState, Instance = last.Instance};
                _formController.CloseForm(last.Form, FormOpenMethod.NextPage, () => RaiseFormStateChanged(last));
                _layers.DetachElementFromLayer(LayerId.Forms);
                _openedForms.Add(form);
                _formController.OpenForm(form.Form, FormOpenMethod.NextPage, state, () => RaiseFormStateChanged(form));
                _layers.AttachElementToLayer(LayerId.Forms);
            }
            UpdateFormChainOpened();
        }
        
        /// <summary>
        /// Drops the entry under the top one without closing or animating it. With a single entry
        /// the whole chain is closed instead, and an empty stack is left untouched.
        /// </summary>
        public void RemovePreviousSync()
        {
            if (_openedForms.Count == 0)
            {
                return;
            }
            if (_openedForms.Count <= 1)
            {
                CloseSync();
                return;
            }
            var idx = _openedForms.Count - 2;
            _openedForms.RemoveAt(idx);
            UpdateFormChainOpened();
        }

        /// <summary>
        /// Goes back one step and is ignored while a transition animates. The top form closes as
        /// PrevPage and its state-changed event fires at once rather than after the animation. The
        /// form below then reopens with the State captured when it was covered, and with one entry
        /// the chain is closed.
        /// </summary>
        public void OpenPreviousSync()
        {
            if (_openedForms.Count == 0 || _formController.Animating)
            {
                return;
            }
            if (_openedForms.Count <= 1)
            {
                CloseSync();
                return;
            }
            var idx = _openedForms.Count - 1;
            var last = _openedForms[idx];
            _formController.CloseForm(last.Form, FormOpenMethod.PrevPage);
            RaiseFormStateChanged(last);
            _openedForms.RemoveAt(idx);
            {
                idx = _openedForms.Count - 1;
                var prev = _openedForms[idx];
                _formController.OpenForm(prev.Form, FormOpenMethod.PrevPage, prev.State, () => RaiseFormStateChanged(prev));
            }
            UpdateFormChainOpened();
        }
        
        /// <summary>
        /// Ignored while a transition animates, so a close requested mid-animation is dropped
        /// rather than queued.
        /// </summary>
        public void CloseSync()
        {
            if (_formController.Animating)
            {
                return;
            }
            
            CloseChain();
            UpdateFormChainOpened();
        }
        
        #region Private methods

        private void CloseChain()
        {
            // The layers under the forms layer are shown again even when nothing is open.
            _layers.ShowLower(LayerId.Forms);
            
            if (_openedForms.Count == 0)
            {
                return;
            }
            
            var idx = _openedForms.Count - 1;
            var last = _openedForms[idx];
            if (last.Form != null)
            {
                // Only the top form is closed; cached instances are destroyed after its close
                // finishes, unless a form was opened meanwhile.
                _formController.CloseForm(last.Form, FormOpenMethod.Clean, () =>
                {
                    RaiseFormStateChanged(last);
                    if (!_openedForms.Any(f => f.Form != null && f.Form.IsOpened))
                    {
                        ClearCache();
                    }
                });
            }
            
            // The stack is emptied before the close callback runs, which is why that callback
            // finds only forms opened after this point.
            ResetFormsChain();
        }

        /// <summary>
        /// Destroys every cached instance, secondary ones first, and empties both caches; prefabs
        /// in _prefabs stay loaded.
        /// </summary>
        private void ClearCache()
        {
            foreach (var kvp in _secondaryForms)
            {
                DestroyForm(kvp.Value);
            }
            
            _secondaryForms.Clear();
            
            foreach (var kvp in _forms)
            {
                DestroyForm(kvp.Value);
            }
            
            _forms.Clear();
        }

        /// <summary>
        /// Replays each queued request through Open, so each opens on a later frame; the queue is
        /// then emptied.
        /// </summary>
        private void OpenFromQueue()
        {
            foreach (var kvp in _formsQueue)
            {
                Open((FormType)kvp.Key, kvp.Value);
            }
            
            _formsQueue.Clear();
        }
        
        /// <summary>
        /// Returns the primary cached instance unless it is open, in which case the secondary
        /// instance is used, created on first need. At most two instances of a type are kept, and a
        /// cached secondary is returned whether or not it is open itself.
        /// </summary>
        private FormState FetchForm(FormType type)
        {
            FormState result;
            if (_forms.TryGetValue((int)type, out result))
            {
                // When the secondary lookup fails, TryGetValue sets result to null before Create
                // replaces it.
                if (result.Form.IsOpened && !_secondaryForms.TryGetValue((int)type, out result))
                {
                    result = Create(type);
                    _secondaryForms[(int)type] = result;
                }
                return result;
            }

            result = Create(type);
            _forms[(int)type] = result;
            return result;
        }

        /// <summary>
        /// Prefers an instance already held by PrefabManager and falls back to loading a prefab;
        /// the flag passed to AddObject records which case applies. Throws when no instance is
        /// produced or it has no IForm component.
        /// </summary>
        private FormState Create(FormType type)
        {
            var prefabPath = BuildPrefabPath(type);
            var prefab = PrefabManager == null ? null : PrefabManager.GetInstance(prefabPath);
            bool isHoldenByPrefabManager = prefab != null;
            if (prefab == null)
            {
                prefab = LoadPrefab(type);
            }
            
            var instance = _layers.AddObject(LayerId.Forms, prefab, isHoldenByPrefabManager);
            if (instance == null)
            {
                throw new InvalidOperationException("Cannot instantiate Form " + type);
            }
            
            // Only instances held by PrefabManager are activated here.
            if (isHoldenByPrefabManager && PrefabManager != null)
            {
                PrefabManager.ActivateInstance(prefab);
            }
            var result = (IForm)instance.GetComponent(typeof(IForm));
            if (result == null)
            {
                throw new InvalidOperationException("Cannot find IForm component for " + type);
            }
            return new FormState {Form = result, Instance = instance};
        }

        /// <summary>
        /// Tries, in order, the prefab cached for the type, the Prefabs/_Forms/ path in Resources,
        /// then the Prefabs/Forms/ path in PrefabManager and in Resources. Whatever is found is
        /// cached, and it throws if every lookup fails.
        /// </summary>
        private GameObject LoadPrefab(FormType type)
        {
            GameObject result;
            if (_prefabs.TryGetValue((int) type, out result))
            {
                return result;
            }

            result = Resources.Load<GameObject>(BuildNewPrefabPath(type));

            if (result != null)
            {
                _prefabs[(int)type] = result;
                return result;
            }
            
            var prefabPath = BuildPrefabPath(type);
            
            if (PrefabManager != null)
            {
                result = PrefabManager.GetPrefab(prefabPath);
            }
            
            if (result == null)
            {
                result = Resources.Load<GameObject>(prefabPath);
                
                if (result == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot load {0} prefab: {1}", type, prefabPath));
                }                
            }
            
            _prefabs[(int)type] = result;
            return result;
        }

        private static string BuildPrefabPath(FormType type)
        {
            return PrefabPath + type.ToString().Replace("_", "/");
        }
        
        private static string BuildNewPrefabPath(FormType type)
        {
            return "Prefabs/_Forms/" + type.ToString().Replace("_", "/");
        }

        private void DestroyForm(FormState form)
        {
            var instance = form.Instance;
            // Unity's overloaded bool check also skips an instance that was already destroyed.
            if (!instance)
            {
                return;
            }
            // When PrefabManager reports that it handled the instance, Object.Destroy is not
            // called.
            if (PrefabManager != null && PrefabManager.DerstoyInstance(instance))
            {
                return;
            }
            Object.Destroy(instance);
        }

        private void ResetFormsChain()
        {
            _openedForms.Clear();
        }

        #endregion
        
        #region Scene state observer methods

        /// <summary>
        /// Adding is enabled before the queue replays, since Open would otherwise queue the same
        /// requests again.
        /// </summary>
        private void OnSceneLoaded()
        {
            _formsAddingDisabled = false;
            // Primary and secondary references are forgotten here, as they belonged to the unloaded scene;
            // queued opens run after.
            _forms.Clear();
            _secondaryForms.Clear();
            OpenFromQueue();
            UpdateFormChainOpened();
        }

        /// <summary>
        /// Empties the stack without destroying instances; their cache entries are dropped when the
        /// next scene loads.
        /// </summary>
        private void OnSceneUnloading()
        {
            _formsAddingDisabled = true;
            ClearForms(false);
        }

        /// <summary>
        /// Keeps the stack and passes destroy=true, which has an effect only when DisableCache is
        /// false.
        /// </summary>
        private void OnMemoryWarning()
        {
            ClearForms(true, false);
        }

        /// <summary>
        /// With destroy set, only primary cached instances are considered, and only those that are
        /// closed, absent from the stack and still present are destroyed.
        /// </summary>
        private void ClearForms(bool destroy, bool resetOpenedForms = true)
        {
            if (resetOpenedForms)
            {
                ResetFormsChain();
            }
            UpdateFormChainOpened();
            if (DisableCache || !destroy)
            {
                return;
            }
            
            var forAddorRemove = _forms.Where(kvp => !kvp.Value.Form.IsOpened && _openedForms.All(state => state.Form.Type != (FormType)kvp.Key) && kvp.Value.Instance != null);
            foreach (var kvp in forAddorRemove)
            {
                DestroyForm(kvp.Value);
            }
        }

        #endregion    

        private void UpdateFormChainOpened()
        {
            // True whenever at least one form is on the stack.
            FormsChainOpened.Set(_openedForms != null && _openedForms.Count > 0);
        }

        /// <summary>
        /// Handlers receive the form itself as its IFormState.
        /// </summary>
        private void RaiseFormStateChanged(FormState state)
        {
            if (_onFormStateChanged != null)
            {
                _onFormStateChanged(state.Form);
            }
        }
    }
}
