/*
 * Sets a troop icon's sprite to "u_" plus the content id, without the regular-troop mapping or
 * atlas search that NordsTroopIconBinding does.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Bindings {
  [AddComponentMenu("Braredex/Bindings/Game/Nords LoadingScene Troop Icon Binding")]
  internal class NordsLoadingSceneTroopIconBinding : NordsTroopIconBinding {
    protected override void Bind() {
      Property property = FindProperty(Path);

      if (property == null) {
        return;
      }

      // Accepts a scene object type, an int id or a long id, tried in that order; the first match
      // wins.
      if (!property.TryGetProperty(out SceneObjectType) && !property.TryGetProperty(out ContentIdInt) &&
          !property.TryGetProperty(out ContentIdLong)) {
        return;
      }

      property.OnChange += OnChange;
    }

    protected override void SetContentFrame(long contentId) {
      if (SpriteReceiver == null) {
        return;
      }

      SpriteReceiver.spriteName = string.Format("u_{0}", contentId);
      SpriteReceiver.GetAtlasSprite();
    }
  }
}
