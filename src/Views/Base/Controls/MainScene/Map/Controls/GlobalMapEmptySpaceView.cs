/*
 * Shows one empty-space tile on the global map and picks its sprite by id, taken from a loaded
 * atlas when one exists and otherwise from an asset bundle. Init and Unity's Start can run in
 * either order: each sets its own flag, Init calls Start again if Start has already run, and Start
 * does nothing until Init has run. SetPosition places the tile on the cell grid and does not
 * depend on the sprite.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Managing;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using ModuleLoader = Assets.Views.Base.Common.Managing.ModuleLoader;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
  public class GlobalMapEmptySpaceView : MonoBehaviour
  {
    public UISprite Target;
    public ModuleLoader Loader;

    public List<string> BundleNames;

    private GlobalSpritesList.SpriteData _data;
    private bool _inited;
    private bool _started;


    public MapPosStruct CurrentPosition { get; private set; }
    public int EmptinessId { get; private set; }

    public void Init(int emptinessId)
    {
      EmptinessId = emptinessId;
      _inited = true;
      if (Target != null)
      {
        var allSprites = GlobalSpritesList.GetsSprites(
          GlobalSpritesList.SpritesType.GlobalMapEmptiness);
        if (allSprites != null)
          _data = allSprites[EmptinessId];
      }
      if (_started) Start();
    }

    public void SetActive(bool value)
    {
      gameObject.SetActive(value);
    }

    protected void Start()
    {
      _started = true;

      if (!_inited) return;

      if (Target != null && _data != null)
      {
        var atlasHolder = AtlasHolderBehavior.GetHolderByType(
          AtlasHolderBehavior.AtlasTypes.GlobalMap);
        if (atlasHolder != null)
        {
          var atlas = atlasHolder.GetAtlas(_data.FrameName);
          if (atlas != null)
          {
            Target.atlas = atlas;
            Target.spriteName = _data.FrameName;
            Target.width = _data.Width;
            Target.height = _data.Height;
            // Once the data is applied it is dropped, so a later Start with no fresh data goes
            // straight to the bundle path.
            _data = null;
            return;
          }
        }
      }

      // Reached when there is no Target, no sprite data, no atlas holder or no atlas for the
      // frame.
      TryLoadFromBundle();
    }

    private void TryLoadFromBundle()
    {
      // The id is also an index into BundleNames, so a negative or too large id, or a null list,
      // skips loading.
      if (EmptinessId < 0 || BundleNames == null || EmptinessId >= BundleNames.Count) return;

      var item = BundleNames[EmptinessId];
      if (item == null) return;
      Loader.BundleObjectName = item;
      Loader.LoadOnDemand(true);
    }

    public void SetPosition(MapPosStruct pos)
    {
      CurrentPosition = pos;

      // Half the empty-space block in world units, so the tile is centred on its block instead of
      // sitting at its corner. For example, if EmptySpaceSize is 2 and CellSize is 100, the delta
      // is 100, and cell (3, 0) lands at (400, 100).
      float emptySpaceDelta = GlobalMapUtils.EmptySpaceSize * .5f * GlobalMapUtils.CellSize;
      transform.localPosition =
        new Vector3(pos.X * GlobalMapUtils.CellSize + emptySpaceDelta, pos.Y * GlobalMapUtils.CellSize + emptySpaceDelta);
    }
  }
}
