/*
 * Shows a troop icon by mapping mutant or red troop ids to their regular troop, building the
 * sprite name from Template, and picking the first atlas in Atlases that holds that sprite.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Views.NGUI.Controls.Bindings;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Bindings {
  public class NordsTroopIconBinding : BaseContentIconBinding {
    public List<UIAtlas> Atlases;

    protected override void OnAwake() {
      // Set after base.OnAwake so it replaces any template the base assigned.
      base.OnAwake();
      Template = "u_{0}";
    }

    protected override void SetContentFrame(long contentId) {
      if (SpriteReceiver == null) {
        return;
      }

      TroopsTypeId id = (TroopsTypeId)contentId;
      // The red mapping is tried only when the mutant mapping yields null.
      TroopsTypeId? regularTroopId = (TroopsHelper.GetRegularTroopIfCurrentMutant(id) ??
                                      TroopsHelper.GetRegularTroopIfCurrentRed(id));

      if (regularTroopId != null) {
        contentId = (int)regularTroopId;
      }

      string value = string.Format(Template, contentId);
      SpriteReceiver.atlas = GetUiAtlas(Atlases, value);
      SpriteReceiver.spriteName = value;
      SpriteReceiver.GetAtlasSprite();
    }

    /// <summary>
    /// Returns null when no listed atlas has the sprite, which clears the receiver's atlas.
    /// </summary>
    private static UIAtlas GetUiAtlas(ICollection<UIAtlas> atlases, string value) {
      if (atlases == null || atlases.Count == 0) {
        return null;
      }

      return atlases.FirstOrDefault(atlas => atlas != null && atlas.GetSprite(value) != null);
    }
  }
}
