/*
 * Greys out a GameObject and its widgets from a boolean property, where true means disabled. The
 * UpdateParams coroutine applies each change at the end of the frame: BoxColliders are switched
 * off, UIText labels get DisabledLableColor, and widgets tween to DisabledHsv. The earlier label
 * colours and widget HSVs are remembered in two dictionaries, so a later false sets or tweens them
 * back. While the GameObject is inactive, the value waits in _newValue until OnEnabled starts the
 * coroutine.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using Assets.Views.NGUI.Extensions.UI.Text;
using TweenHsv = Assets.Views.NGUI.Extensions.Animations.Tweens.TweenHsv;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Disable Widget Recursively")]
    public class DisableWidgetRecursively : BooleanBinding
    {
        #region Variables

        /// <summary>
        /// Root of the processed subtree; OnAwake throws if it is not set.
        /// </summary>
        public GameObject Object;

        public bool ProcessColliders = true;
        public bool ProcessLabels = true;
        public bool ProcessWidgets = true;
        public float Duration = 0.1f;
        public Vector3 DisabledHsv = new Vector3(0, 0, 1f);
        public Color DisabledLableColor = new Color(0, 0, 0);

        /// <summary>
        /// Label colours recorded at disable time; cleared after every restore so the next disable
        /// reads them afresh.
        /// </summary>
        private readonly Dictionary<UIText, Color> _lableColors = new Dictionary<UIText, Color>();
        /// <summary>
        /// Widget HSVs stored before disabling; entries are overwritten but never removed.
        /// </summary>
        private readonly Dictionary<UIWidget, Vector3> _widgetColors = new Dictionary<UIWidget, Vector3>();
        private bool? _newValue;

        #endregion

        #region Overrides of BooleanBinding

        protected override void OnAwake()
        {
            base.OnAwake();

            if (Object == null)
            {
                throw new InvalidOperationException(
                    "DisableWidgetRecursively: Widget should be set! (nothing to disable)");
            }
        }


        protected override void OnEnabled()
        {
            if (_newValue == null)
            {
                return;
            }

            var value = _newValue.Value;
            _newValue = null;
            StartCoroutine(UpdateParams(value));
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (Object == null)
            {
                return;
            }

            // A coroutine cannot start on an inactive GameObject, so the value is parked for
            // OnEnabled.
            if (!gameObject.activeInHierarchy)
            {
                _newValue = newValue;
                return;
            }

            StartCoroutine(UpdateParams(newValue));
        }

        #endregion

        private IEnumerator UpdateParams(bool isDisabled)
        {
            // Kept until applied, so a deactivation before the frame end still re-applies it.
            _newValue = isDisabled;

            yield return new WaitForEndOfFrame();

            _newValue = null;

            var widgets = new List<UIWidget>();
            // By default GetComponentsInChildren skips inactive children, so hidden widgets are
            // left as they are.
            widgets.AddRange(Object.GetComponentsInChildren<UIWidget>());
            // Object may carry no UIWidget, in which case a null is added and skipped in the loop.
            widgets.Add(Object.GetComponent<UIWidget>());

            foreach (var widget in widgets)
            {
                if (widget == null)
                {
                    continue;
                }

                if(ProcessColliders)
                {
                    UpdateColliderParams(widget.gameObject, isDisabled);
                }
                
                if (ProcessLabels)
                {
                    // The cast turns widgets that are not UIText into null, which
                    // UpdateLabelsParams ignores.
                    UpdateLabelsParams(widget as UIText, isDisabled);
                }

                if (ProcessWidgets)
                {
                    UpdateWidgetParams(widget, isDisabled);
                }
            }

            if (!isDisabled)
            {
                _lableColors.Clear();
            }
        }

        private static void UpdateColliderParams(GameObject obj, bool isDisabled)
        {
            if (obj == null)
            {
                return;
            }

            var collider = obj.GetComponent<BoxCollider>();
            if (collider != null)
            {
                collider.enabled = !isDisabled;
            }
        }

        private void UpdateLabelsParams(UIText label, bool isDisabled)
        {
            if (label == null)
            {
                return;
            }

            if (isDisabled && !_lableColors.ContainsKey(label))
            {
                _lableColors.Add(label, label.color);
            }

            // A label that was not recorded while disabling has nothing to restore and keeps its
            // colour.
            if (!isDisabled && !_lableColors.ContainsKey(label))
            {
                return;
            }

            // Black labels are left untouched when disabling; restoring always applies the
            // saved colour.
            if (isDisabled && label.color == Color.black)
            {
                return;
            }

            var color = isDisabled ? DisabledLableColor : _lableColors[label];
            label.color = color;
        }

        private void UpdateWidgetParams(UIWidget widget, bool isDisabled)
        {
            if (widget == null)
            {
                return;
            }

            if (isDisabled)
            {
                // A widget already at DisabledHsv keeps its saved entry, so a second disable does
                // not replace the original with the disabled value: Hsv (0.2, 1, 1) is stored
                // once, and after the tween ends a repeat disable leaves (0.2, 1, 1) stored.
                if (widget.Hsv != DisabledHsv)
                {
                    if (_widgetColors.ContainsKey(widget))
                    {
                        _widgetColors[widget] = widget.Hsv;
                    }
                    else
                    {
                        _widgetColors.Add(widget, widget.Hsv);
                    }
                }
            }
            // A widget with no stored HSV has no value to tween back to, so restoring leaves it
            // alone.
            if (!isDisabled && !_widgetColors.ContainsKey(widget))
            {
                return;
            }
            var color = isDisabled ? DisabledHsv : _widgetColors[widget];

            // Tweens over Duration seconds toward the target HSV rather than setting it at once.
            TweenHsv.Begin(widget.gameObject, Duration, color);
        }
    }

}
