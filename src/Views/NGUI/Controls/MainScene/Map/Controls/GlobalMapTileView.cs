/*
 * Places a single map tile sprite. `Init` parents it, resets its scale and position, records its
 * index and target size, and assigns the sprite. `Set` then moves it to a map position using that
 * size.
 */
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    using Base.Common.Misc;

    public class GlobalMapTileView : MonoBehaviour
    {
        private Vector2 _tileSize;
        private Transform _targeTransform;
        public SpriteRenderer SpriteTarget;

        public MapPosStruct CurrentMapPos{ get; private set; }
        public int TileIndex{ get; private set; }

        private Transform Target
        {
            // Caches the transform on first use.
            get{ return _targeTransform ?? (_targeTransform = transform); }
        }

        public virtual void Init(Transform parentContainer, Sprite tex, int tileIndex, Vector2 tileTargetSize)
        {
            Target.parent = parentContainer;
            Target.localScale = Vector3.one;
            Target.localPosition = Vector3.zero;

            _tileSize = tileTargetSize;
            TileIndex = tileIndex;

            // Falls back to a `SpriteRenderer` on the same object; if none exists, the sprite is
            // not assigned.
            if (!SpriteTarget)
            {
                SpriteTarget = GetComponent<SpriteRenderer>();
            }

            if (SpriteTarget)
            {
                SpriteTarget.sprite = tex;
            }
        }

        /// <summary>
        /// Depends on the size stored by `Init`, so `Init` must run first.
        /// </summary>
        public void Set(MapPosStruct pos)
        {
            CurrentMapPos = pos;
            Target.localPosition = GlobalMapUtils.Instance.ConvertToRealPositionReal(pos, _tileSize);
        }
    }
}
