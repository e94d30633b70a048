/*
 * One cell of the ruler: its widget width is the cell width for the current zoom, and its label
 * shows Value. GlobalMapRulerController sets Value, position and label visibility on each redraw.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    public class GlobalMapRulerItem : MonoBehaviour
    {
        public UIWidget Self;
        public UITextAdapter TargetLabel;

        private int _value;

        public int Value
        {
            get { return _value; }
            // Identical values are skipped, so the label is rewritten only when the number
            // changes. Awake writes the starting value because this setter ignores the initial 0.
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;

                if (TargetLabel != null)
                {
                    TargetLabel.text = _value.ToString();
                }
            }
        }

        public bool LabelVisible
        {
            get { return TargetLabel.gameObject.activeSelf; }
            set { TargetLabel.gameObject.SetActive(value); }
        }

        public int Width
        {
            get { return Self.width; }
        }

        protected void Awake()
        {
            if (TargetLabel != null)
            {
                TargetLabel.text = _value.ToString();
            }
        }

        public void UpdateScale(float scale)
        {
            // Uses the same formula as the controller's cell width, so positions computed from
            // Width line up with the ruler grid.
            Self.width = (int) (GlobalMapUtils.CellSize / scale);
        }
    }
}
