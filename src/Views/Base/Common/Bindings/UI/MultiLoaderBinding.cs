/*
 * Shows one of several prefabs through a ModuleLoader. Each loaded instance is cached by its index
 * in Values, so switching back reactivates it rather than loading it again.
 */
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.UI
{
    public class MultiLoaderBinding : MultiValueBinding<GameObject>
    {
        public ModuleLoader Target;

        private GameObject[] _instances;
        private GameObject _last;


        protected override void Bind()
        {
            base.Bind();
            // One cache slot for each entry in Values, sized when bound.
            _instances = new GameObject[Values.Count];
        }

        private int GetValueIndex(GameObject value)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                if (value == Values[i])
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void SetNewValue(GameObject value)
        {
            if (!value || _last == value)
                return;

            if (_last)
            {
                var oldIndex = GetValueIndex(_last);
                if (oldIndex != -1 && _instances[oldIndex])
                {
                    _instances[oldIndex].SetActive(false);
                }
                else
                {
                    // No cached copy yet means the visible object is the one Target last loaded,
                    // so it is hidden and stored. Example: with Values [A, B], A shown and then B
                    // picked, A's instance goes to slot 0 and B loads; picking A again hides B
                    // into slot 1 and reactivates slot 0.
                    Target.Instance.gameObject.SetActive(false);

                    if (oldIndex != -1)
                    {
                        _instances[oldIndex] = Target.Instance;
                    }
                }
            }

            var index = GetValueIndex(value);
            if (index != -1)
            {
                if (_instances[index])
                {
                    _instances[index].SetActive(true);
                    _last = value;
                    return;
                }
            }

            _last = value;
            Target.ModuleTemplate = value;
            Target.LoadOnDemand(false);
        }
    }
}
