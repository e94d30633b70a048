/*
 * A pooled background tile of the global map. Init attaches it to a container with reset scale and
 * position, and records its sprite index and size. Set then moves it to a map cell, converting the
 * position through GlobalMapUtils with the stored tile size, so Init must run before Set.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    using ViewModel.Base.Controls.MainScene.Map;

    public class GlobalMapTileView : MonoBehaviour
    {
        private Vector2 _tileSize;
        private Transform _targeTransform;

        public MapPosStruct CurrentMapPos { get; private set; }
        public int TileIndex { get; private set; }

        public SpriteRenderer SpriteTarget;
        private Transform Target { get { return _targeTransform ?? (_targeTransform = transform); }}

        public virtual void Init(Transform parentContainer, Sprite tex, int tileIndex, Vector2 tileTargetSize)
        {
            Target.parent = parentContainer;
            Target.localScale = Vector3.one;
            Target.localPosition = Vector3.zero;
            _tileSize = tileTargetSize;
            TileIndex = tileIndex;
            // If no renderer is assigned, a SpriteRenderer on the same object is used instead; if
            // there is neither, the sprite is left unset.
            if (!SpriteTarget)
            {
                SpriteTarget = GetComponent<SpriteRenderer>();
            }
            if (SpriteTarget)
            {
                SpriteTarget.sprite = tex;
            }   
        }

        public void Set(MapPosStruct pos)
        {
            CurrentMapPos = pos;
            Target.localPosition = GlobalMapUtils.Instance.ConvertToRealPosition(pos, _tileSize);
        }
    }
}
