/*
 * One ruler cell: a widget whose width follows the scaled map cell size, and a label showing an
 * integer that is rewritten only when Value changes.
 */
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Rulers
{
  public class GlobalMapRulerItem : MonoBehaviour
  {
    public UIWidget Self;
    public UIText TargetLabel;

    private int _value;

    public int Value
    {
      get { return _value; }
      set
      {
        if (_value == value) return;
        _value = value;
        if (TargetLabel != null)
          TargetLabel.text = _value.ToString();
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
        TargetLabel.text = _value.ToString();
    }

    public void UpdateScale(float scale)
    {
      // The same truncated formula as the controller's cellSize, so items tile exactly at its cell
      // spacing.
      Self.width = (int)(GlobalMapUtils.CellSize/scale);
    }
  }
}
