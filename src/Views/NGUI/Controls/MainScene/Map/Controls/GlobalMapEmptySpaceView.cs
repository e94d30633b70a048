/*
 * Shows one empty-space tile on the global map. Init and Unity's Start can arrive in either order,
 * so the _inited and _started flags make whichever comes second apply the sprite. Start first
 * tries the sprite entry for EmptinessId with an atlas from the global map atlas holder. If that
 * fails, it loads the tile through ModuleLoader using BundleNames[EmptinessId]. SetPosition places
 * the tile from its cell coordinates.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapEmptySpaceView : MonoBehaviour
    {
        public UISprite Target;

        public ModuleLoader Loader;
        public List<string> BundleNames;
        #region Properties

        public MapPosStruct CurrentPosition { get; private set; }

        public int EmptinessId { get; private set; }

        #endregion
        private GlobalSpritesList.SpriteData _data;

        #region Methods
        public void Init(int emptinessId)
        {
            EmptinessId = emptinessId;

            _inited = true;
            if (Target != null)
            {
                var list = GlobalSpritesList.GetsSprites(GlobalSpritesList.SpritesType.GlobalMapEmptiness);
                if (list != null)
                {
                    // EmptinessId is used directly as an index here, so it must be within the
                    // sprite list's range whenever Target is set.
                    _data = list[EmptinessId];
                }
            }
            // If Start has already run, it is called again so the sprite is applied now.
            if (_started)
                Start();
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        private bool _inited;
        private bool _started = false;
        /// <summary>
        /// Applies the sprite of the initialized emptiness id, or loads it from a bundle.
        /// </summary>
        protected void Start()
        {
            _started = true;
            // Before Init there is no id to show; Init calls Start again later.
            if (!_inited) return;

            if (Target != null && _data != null)
            {
                var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
                if (holder != null)
                {
                    var atlas = holder.GetAtlas(_data.FrameName);
                    if (atlas != null)
                    {
                        Target.atlas = atlas;
                        Target.spriteName = _data.FrameName;
                        Target.width = _data.Width;
                        Target.height = _data.Height;
                        _data = null;
                        return;
                    }
                }
            }

            TryLoadFromBundle();
        }

        private void TryLoadFromBundle()
        {
            // A negative or out-of-range id, or a missing name list, skips loading instead of
            // throwing.
            if (EmptinessId < 0 || BundleNames == null || EmptinessId >= BundleNames.Count) return;

            var bundleName = BundleNames[EmptinessId];
            if (bundleName == null) return;

            Loader.BundleObjectName = bundleName;
            Loader.LoadOnDemand();
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="pos">The position in the cells on a global map.</param>
        public void SetPosition(MapPosStruct pos)
        {
            CurrentPosition = pos;
            // Adds half the tile's span in cells so the tile is centred on its area. For example,
            // if CellSize were 10 and EmptySpaceSize 4, cell (2, 3) would land at (40, 50).
            var halfIslandCell = GlobalMapUtils.EmptySpaceSize * 0.5f * GlobalMapUtils.CellSize;
            transform.localPosition = new Vector3(
                pos.X * GlobalMapUtils.CellSize + halfIslandCell,
                pos.Y * GlobalMapUtils.CellSize + halfIslandCell);
        }

        #endregion
    }
}
