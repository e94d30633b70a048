/*
 * Keeps at most one of a list of GameObjects active, chosen by Index. Setting a new Index
 * deactivates every other non-null object, activates the chosen one when it is in range, records
 * it as Selected and raises OnChange. Setting the current value again does nothing. Awake selects
 * the first object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    public class Demultiplexer : MonoBehaviour
    {
        public List<GameObject> Objects;

        private int _index = -1;

        public event Action<int> OnChange;

        public GameObject Selected { get; private set; }

        public int Index
        {
            get { return _index; }
            set { SetNewValue(value); }
        }

        protected void Awake()
        {
            Index = 0;
        }

        protected void Reset()
        {
        }

        private void SetNewValue(int value)
        {
            if (value == _index) return;

            for (var i = 0; i < Objects.Count; i++)
            {
                var go = Objects[i];
                if (go != null && i != value)
                    go.SetActive(false);
            }

            // An out-of-range value such as -1 leaves every object inactive and keeps the previous
            // Selected, but still stores the index and notifies listeners.
            if (value >= 0 && value < Objects.Count)
            {
                Selected = Objects[value];
                Selected.SetActive(true);
            }

            _index = value;

            if (OnChange != null)
                OnChange(_index);
        }
    }
}
