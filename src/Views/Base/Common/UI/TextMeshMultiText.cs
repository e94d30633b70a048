/*
 * Keeps one string mirrored across a main TextMesh and any number of extra TextMesh labels.
 * SetText stores the string, and OnTextChange copies it to every assigned label.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    public class TextMeshMultiText : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public string Text;

        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public TextMesh MainLabel;

        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public List<TextMesh> SlaveLabels;

        public void SetText(string text)
        {
            Text = text;
            this.OnTextChange();
        }

        public void OnTextChange()
        {
            if (MainLabel)
                MainLabel.text = Text;

            // The Where uses Unity's object truth test, so unassigned or destroyed entries in the
            // list are skipped.
            foreach (var slaveLabel in SlaveLabels.Where(o => o))
                slaveLabel.text = Text;
        }
    }
}
