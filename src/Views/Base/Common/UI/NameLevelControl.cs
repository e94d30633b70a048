/*
 * Lays out a Name and a Level text in one row inside this widget: Name starts at the widget's left
 * edge and Level follows after Gap. When the pair plus Gap would exceed the widget width, Name is
 * narrowed to the space left and its label or text is clamped with an ellipsis; otherwise it
 * resizes freely. Layout runs on size events from the widget, Name and Level, and also when Update
 * sees a tracked value change.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;
using UIText = Assets.Views.NGUI.Extensions.UI.Text.UIText;

namespace Assets.Views.Base.Common.UI
{
    [RequireComponent(typeof(UIWidget))]
    public class NameLevelControl : MonoBehaviour
    {
        public UITextAdapter Name;
        public UITextAdapter Level;
        public int Gap;
  
        private UIWidget _widget;
        private int _oldWidgetWidth;
        private int _oldNameWidth;
        private int _oldLevelWidth;
        private int _oldGap;
        private string _oldNameText;
        private UIText _nameUiText;
        private UILabel _nameUiLabel;

        public void OnEnable()
        {
            if (!_widget)
            {
                _widget = GetComponent<UIWidget>();
            }

            _widget.OnSizeChanged += Process;
            Name.OnSizeChanged += Process;
            Level.OnSizeChanged += Process;

            if (Name == null)
            {
                throw new System.NullReferenceException("NameLevelControl: Name == null");
            } 
            if (Level == null)
            {
                throw new System.NullReferenceException("NameLevelControl: Level == null");
            }

            // A UIText on Name takes precedence over a UILabel when both exist.
            _nameUiText = Name.GetComponent<UIText>();
            _nameUiLabel = Name.GetComponent<UILabel>();
            if (_nameUiLabel == null && _nameUiText == null)
            {
                throw new System.NullReferenceException("NameLevelControl: No UILabel or UIText component for Name");
            }
        }

        public void OnDisable()
        {
            _widget.OnSizeChanged -= Process;
            Name.OnSizeChanged -= Process;
            Level.OnSizeChanged -= Process;
        }

        /// <summary>
        /// Polling catches Gap, width and Name text changes that raise no size event; a clamped
        /// Name keeps its width when its text changes.
        /// </summary>
        public void Update()
        {
            if (DetectChanges())
            {
                Process();
            }
        }

        private bool DetectChanges()
        {
            // Compares against the values saved at the end of the last layout.
            return _oldWidgetWidth != _widget.width || _oldNameWidth != Name.width || _oldLevelWidth != Level.width || _oldGap != Gap || _oldNameText != Name.text;
        }

        private void Process()
        {
            var overflowMethod = UILabel.Overflow.ResizeFreely;
            var isEllipsis = false;

            // Example: widget 200, level 40, gap 10 gives a name width of 150. Reaching the width
            // exactly still fits, so a clamped Name goes back to its own width on the next pass.
            if (Name.width + Level.width + Gap > _widget.width)
            {
                Name.width = _widget.width - Level.width - Gap;
                overflowMethod = UILabel.Overflow.ClampContent;
                isEllipsis = true;
            }

            if (_nameUiText != null)
            {
                // The overflow mode is converted to UIText's enum by its numeric value.
                _nameUiText.overflowMethod = (UIText.Overflow)overflowMethod;
                _nameUiText.IsEllipsis = isEllipsis;
            }
            else if (_nameUiLabel != null)
            {
                _nameUiLabel.overflowMethod = overflowMethod;
                _nameUiLabel.Ellipses = isEllipsis;
            }

            Reposition();

            // These are saved after layout, so Update doesn't repeat it until something changes.
            _oldWidgetWidth = _widget.width;
            _oldNameWidth = Name.width;
            _oldLevelWidth = Level.width;
            _oldGap = Gap;
            _oldNameText = Name.text;
        }

        private void Reposition()
        {
            // Example: a 200 wide widget with a centered pivot gives x -100 for Name, and a Name
            // 150 wide with Gap 10 puts Level at 60. Positions are floored to whole units, and y
            // is always 0.
            var pivotOffset = NGUIMath.GetPivotOffset(_widget.pivot);
            float x = -_widget.width * pivotOffset.x;
            Name.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0));
            x += Name.width + Gap;
            Level.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0));
        }
    }
}
