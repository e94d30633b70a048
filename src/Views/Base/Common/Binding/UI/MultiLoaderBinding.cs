/*
 * Loads one of several module templates through a ModuleLoader, chosen by the inherited
 * multi-value binding. Each loaded instance is kept, so switching back to a template reactivates
 * it instead of loading it again. _instances runs parallel to Values and is rebuilt empty on each
 * Bind, and _last remembers the template currently shown.
 */
using Assets.Views.Base.Common.Managing;

using UnityEngine;
using ModuleLoader = Assets.Views.Base.Common.Managing.ModuleLoader;

namespace Assets.Views.Base.Common.Binding.UI
{
    /// <summary>
    /// Binding for loading item by indexing
    /// </summary>
    public class MultiLoaderBinding : MultiValueBinding<GameObject>
    {
        public ModuleLoader Target;

        private GameObject[] _instances;
        private GameObject _last;

        protected override void Bind()
        {
            base.Bind();

            this._instances = new GameObject[Values.Count];
        }

        private int GetValueIndex(GameObject value)
        {
            for (var i = 0; i < Values.Count; ++i)
            {
                // Matches by Unity object equality. If a template appears twice, the first index
                // wins.
                if (value != Values[i])
                    continue;

                return i;
            }

            return -1;
        }

        protected override void SetNewValue(GameObject value)
        {
            // A null template, or the one already shown, changes nothing.
            if (!value || _last == value)
                return;

            if (_last)
            {
                var valueIndex = GetValueIndex(this._last);
                if (valueIndex != -1 && this._instances[valueIndex])
                {
                    this._instances[valueIndex].SetActive(false);
                }
                else
                {
                    // The previous template has no cached instance yet, so the loader's current
                    // instance is taken as its instance, hidden and stored. With Values [A, B],
                    // showing A and then B caches A's instance at slot 0, and going back to A
                    // reactivates it.
                    Target.Instance.gameObject.SetActive(false);
                    if (valueIndex != -1)
                    {
                        this._instances[valueIndex] = Target.Instance;
                    }
                }
            }

            this._last = value;
            var index = GetValueIndex(value);
            if (index != -1 && this._instances[index])
            {
                this._instances[index].SetActive(true);
                return;
            }

            Target.ModuleTemplate = value;
            Target.LoadOnDemand(false);
        }
    }
}
