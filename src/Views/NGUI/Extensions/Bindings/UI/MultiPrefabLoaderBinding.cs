/*
 * Chooses which prefab a WidgetModuleLoader loads, from a bound int index or bool flag. OnChange
 * maps the property to an index through GetCurrentIndex, takes that entry of Targets and hands it
 * to the loader as its template, then asks the loader to load. An empty list, an out-of-range
 * index or a null entry is ignored, and nothing is loaded.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Prefab Loader Binding")]
    public class MultiPrefabLoaderBinding : Binding
    {
        public List<GameObject> Targets;
        public WidgetModuleLoader Loader;
        public bool ResetPosition;
        public Vector3 Position;

        private Property<int> _index;
        private Property<bool> _boolValue; 


        protected override void Bind()
        {
            var property = FindProperty(Path);
            // The int form is tried first and the bool lookup runs only if it fails; when neither
            // matches, the property stays unsubscribed.
            if (!PropertiesHelper.TryGetProperty(property, out _index) && !PropertiesHelper.TryGetProperty(property, out _boolValue))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref _index);
            this.Unsubscribe(ref _boolValue);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            if (Loader == null)
            {
                throw new System.NullReferenceException("ModuleLoderLoader == null");
            }
        }

        protected override void OnChange()
        {
            base.OnChange();

            if (Targets == null || Targets.Count == 0)
            {
                return;
            }

            var index = GetCurrentIndex();
            if (index >= Targets.Count || index < 0)
            {
                return;
            }

            var targetModule = Targets[index];
            if (targetModule == null)
            {
                return;
            }

            Loader.ModuleTemplate = targetModule;
            if (ResetPosition)
            {
                // Position is written to the template object itself, which is the entry from
                // Targets, before the load is requested.
                Loader.ModuleTemplate.transform.localPosition = Position;
            }
            Loader.LoadOnDemand(true);
        }

        protected int GetCurrentIndex()
        {
            // Returns the int value, 1 or 0 for the bool flag, and 0 when neither property is
            // bound.
            var index = 0;
            if (_index != null)
            {
                index = _index.Value;
            }
            else if (_boolValue != null)
            { 
                index = _boolValue.Value ? 1 : 0;
            }
            return index;
        }
    }
}
