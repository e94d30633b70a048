/*
 * Boolean binding that picks a UISprite's sprite name: the bound value chooses ActiveSprite or
 * NormalSprite, and a missing or disabled collider overrides both with DisableSprite. IsEnabled
 * reads and writes the collider's enabled flag and refreshes the sprite whenever it changes.
 */
using Assets.Views.Base.Common.Binding.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
  [AddComponentMenu("Braredex/Binding/Selected Button Binding")]
  public class SelectedButton : NguiBooleanBinding
  {
    public UISprite Target;
    public string NormalSprite = "main_button";
    public string ActiveSprite = "main_button_pressed";
    public string DisableSprite = "main_button_disabled";

    private string _currentSprite = "main_button";

    public bool IsEnabled
    {
      get
      {
        var col = GetComponent<Collider>();
        // Without a collider the button counts as disabled.
        return (bool)col && col.enabled;
      }
      set
      {
        var col = GetComponent<Collider>();
        // Without a collider, setting has no effect.
        if (!col) return;

        if (col.enabled != value)
        {
          col.enabled = value;
          UpdateSprite();
        }
      }
    }

    protected override void OnAwake()
    {
      base.OnAwake();
      if (Target == null)
      {
          Target = this.GetComponentInChildren<UISprite>();
      }

      UpdateSprite();
    }

    private void UpdateSprite()
    {
      if (Target != null)
      {
        Target.spriteName = IsEnabled ? _currentSprite : DisableSprite;
        // Resizes the widget to the new sprite's native size, since the three sprites may differ
        // in size.
        Target.MakePixelPerfect();
      }
    }

    protected override void ApplyNewValue(bool newValue)
    {
      // The choice is kept while disabled, so re-enabling restores the right sprite.
      _currentSprite = newValue ? ActiveSprite : NormalSprite;
      UpdateSprite();
    }
  }
}
