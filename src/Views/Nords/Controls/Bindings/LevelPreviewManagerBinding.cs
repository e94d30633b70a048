/*
 * Switches on one of several configured GameObjects based on an int or bool property and switches
 * the rest off. Bind hooks OnChange to the property, GetCurrentIndex turns the value into a
 * number, and ApplyValue toggles each object.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Bindings {
  public class LevelPreviewManagerBinding : Binding {
    [Serializable]
    public class LevelTarget {
      public int Level;
      public GameObject Target;
    }

    public List<LevelTarget> Targets;
    private Property<int> _index;
    private Property<bool> _boolValue;
    private GameObject _activatedGameObject;

    protected override void Bind() {
      Property property = FindProperty(Path);

      // Tries an int property first, then a bool; if neither matches, nothing is subscribed.
      if (!property.TryGetProperty(out _index) && !property.TryGetProperty(out _boolValue)) {
        return;
      }

      property.OnChange += OnChange;
    }

    protected override void Unbind() {
      _activatedGameObject = null;
      this.Unsubscribe(ref _index);
      this.Unsubscribe(ref _boolValue);
    }

    protected override void OnChange() {
      if (Targets == null || Targets.Count == 0) {
        return;
      }

      int currentIndex = GetCurrentIndex();

      int closestLevelIndex = 0;
      LevelTarget closestLevelTarget = null;

      // Picks the highest Level not above the current value, and earlier entries win ties. For
      // levels [0, 5, 10] at value 7, index 1 is picked. The first non-null entry is taken without
      // a level check, so index 0 stays picked if no level fits.
      for (int i = 0; i < Targets.Count; i++) {
        LevelTarget levelTarget = Targets[i];
        if (levelTarget == null) {
          continue;
        }

        if (closestLevelTarget == null) {
          closestLevelTarget = levelTarget;
          continue;
        }

        if (levelTarget.Level > currentIndex) {
          continue;
        }

        int currentDistance = currentIndex - levelTarget.Level;
        int targetDistance = currentIndex - closestLevelTarget.Level;
        if (targetDistance >= 0 && currentDistance >= targetDistance) {
          continue;
        }

        closestLevelIndex = i;
        closestLevelTarget = levelTarget;
        if (currentDistance == 0) {
          break;
        }
      }

      for (int i = 0; i < Targets.Count; i++) {
        ApplyValue(Targets[i].Target, i == closestLevelIndex);
      }

      _activatedGameObject = null;
      base.OnChange();
    }

    private void ApplyValue(GameObject go, bool value) {
      // Missing or destroyed objects are skipped, and an object switched on earlier in this pass
      // stays on even if a later entry shares it.
      if (!go || go.Equals(_activatedGameObject)) {
        return;
      }

      if (value) {
        _activatedGameObject = go;
      }

      go.SetActive(value);
    }

    private int GetCurrentIndex() {
      int currentIndex = 0;
      if (_index != null) {
        currentIndex = _index.Value;
      } else if (_boolValue != null) {
        // True maps to 1 and false to 0; with no property bound the value is 0.
        currentIndex = _boolValue.Value ? 1 : 0;
      }

      return currentIndex;
    }
  }
}
