/*
 * Holds map layout settings in one scene-wide instance and turns map cell coordinates into local
 * positions. The serialized sizes are exposed as static properties that read through Instance, so
 * that instance must exist before they are used. Position conversion can subtract the virtual
 * block origin of CurrentController, which GlobalMapView assigns when the map mode changes, and it
 * negates y when InvertMapAxisY is set. Sprite lookups go through the GlobalMap atlas holder. The
 * offset helpers derive a repeatable per-coordinate shift from a small linear congruential
 * generator, which moves items away from exact cell centres.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Locations.Mines;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapUtils : SingletonBehavior<GlobalMapUtils>
    {
        #region Constants
        /// <summary>
        /// Call counter shared by every caller of GetRandomTileIndex, so the tile sequence follows
        /// the global call order.
        /// </summary>
        private static int _cnt = 0;

        [SerializeField]
        private int _cellSize = 300;

        [SerializeField]
        private int _emptySpaceSize = 3;

        [SerializeField]
        private int _mapBlockSize = 30;

        [SerializeField]
        private int _mapTowerCellSize = 300;
        #endregion

        #region Public


        public static readonly MapPosStruct[] EmptinessPositions = new[]
                                                                       {
                                                                            new MapPosStruct(5, 19),
                                                                            new MapPosStruct(8, 4),
                                                                            new MapPosStruct(12, 12),
                                                                            new MapPosStruct(17, 25),
                                                                            new MapPosStruct(21, 15),
                                                                            new MapPosStruct(23, 7),
                                                                       };

        /// <summary>
        /// CellSize times 0.8, truncated: the default 300 gives 240.
        /// </summary>
        public static int DefaultSectorSize { get { return (int)(CellSize * 0.8f); } }
        public static Vector2 DefaultSectorSizeVec2 { get { return new Vector2(CellSize * 0.8f, CellSize * 0.8f); } }

        public static int CellSize
        {
            get { return Instance._cellSize; }
        }

        public static int EmptySpaceSize
        {
            get { return Instance._emptySpaceSize; }
        }

        public static int MapBlockSize
        {
            get { return Instance._mapBlockSize; }
        }

        /// <summary>
        /// Integer division, so the default 300 gives 10 and any setting below 30 gives 0.
        /// </summary>
        public static int MapTowerCellSize
        {
            get { return Instance._mapTowerCellSize / 30; }
        }

        /// <summary>
        /// Its VirtualCoordBlockX/Y are subtracted by the Virtual conversions;
        /// GlobalMapView.UpdateCurrentController points this at the controller for the active mode.
        /// </summary>
        public GlobalMapScrollViewController CurrentController;

        /// <summary>
        /// When set, every conversion negates y after adding the offset, so the y offset is negated
        /// as well.
        /// </summary>
        public bool InvertMapAxisY;

        #endregion

        protected override bool DestroyOnLoad
        {
            get { return false; }
        }

        /// <summary>
        /// C# remainder keeps the sign of the dividend: 4 gives 1, 7 gives 1, and -4 gives -1.
        /// </summary>
        public static int GetEmptinessId(int index)
        {
            return index % 3;
        }

        /// <summary>
        /// Multiplies and adds in uint, which wraps modulo 2^32 in an unchecked context, drops the
        /// low 16 bits and takes the remainder. Seed 0 gives 12345 / 65536 = 0, so 0; seed 1 with
        /// max 60 gives 1103527590 / 65536 = 16838, and 16838 % 60 = 38. The final remainder is
        /// computed in long because max is an int. A max of 0 throws DivideByZeroException.
        /// </summary>
        public static uint GetSimplePseudoRandom(uint seed, int max)
        {
            const uint a = 1103515245;
            const uint c = 12345;

            var r = (seed * a + c);

            return (uint)((r / (65536)) % max);
        }

        public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, float size, Vector2 offset)
        {
            // Coordinates are taken relative to the current controller's virtual block. For
            // example, X 105, block 100, size 300 and offset 30 give 5 * 300 + 30 = 1530.
            var result = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size + offset.x, (pos.Y - CurrentController.VirtualCoordBlockY) * size + offset.y);
            if (InvertMapAxisY)
                result.y = -result.y;

            return result;
        }

        public Vector3 ConvertToRealPositionReal(MapPosStruct pos, float size, Vector2 offset)
        {
            var result = new Vector3(pos.X * size + offset.x, pos.Y * size + offset.y);
            if (InvertMapAxisY)
                result.y = -result.y;

            return result;
        }

        public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, Vector2 size)
        {
            var result = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size.x, (pos.Y - CurrentController.VirtualCoordBlockY) * size.y);
            if (InvertMapAxisY)
                result.y = -result.y;

            return result;
        }

        public Vector3 ConvertToRealPositionReal(MapPosStruct pos, Vector2 size)
        {
            var result = new Vector3(pos.X * size.x, pos.Y * size.y);
            if (InvertMapAxisY)
                result.y = -result.y;

            return result;
        }

        /// <summary>
        /// Counter runs 1..101 and then restarts at 0. Multiples of 3 give 2, other multiples of 5
        /// give 3, the remaining multiples of 13 give 5 (13, 91) or 4 (26, 52), and every other
        /// count gives 0 when even or 1 when odd.
        /// </summary>
        public static int GetRandomTileIndex(MapPosStruct pos, int tileCount)
        {
            if (_cnt > 100)
            {
                _cnt = -1;
            }

            _cnt++;

            if (_cnt % 3 == 0) return 2;
            if (_cnt % 5 == 0) return 3;
            if (_cnt % 13 == 0) return _cnt % 2 != 0 ? 5 : 4;

            return _cnt % 2 == 0 ? 0 : 1;
        }

        /// <summary>
        /// Returns zero when there is no GlobalMap holder or the sprite isn't found in it.
        /// </summary>
        public static Vector2 GetSpriteSize(string spriteName)
        {
            var spriteData = GetSpriteDataForSprite(spriteName);
            if(spriteData == null)
                return Vector2.zero;

            return new Vector2(spriteData.width, spriteData.height);
        }

        public static string GetMineLocationSpriteName(MineKindId kindId, int level)
        {
            // Biochips shift the index by level - 1, so Biochips at level 3 uses the entry two
            // places after its kind's index; other kinds ignore level.
            return GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.Locations)[(int)kindId + (kindId == MineKindId.Biochips ? level - 1 : 0)];
        }

        public static UIAtlas GetMapAtlasForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            return holder == null
                       ? null
                       : holder.GetAtlas(spriteName);
        }

        public static UISpriteData GetSpriteDataForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            return holder == null
                       ? null
                       : holder.GetSpriteData(spriteName);
        }

        /// <summary>
        /// Centres an item of size dim in a cell, then shifts it by a pseudo-random amount seeded
        /// by the coordinate. Example: cell 300, dim 240 gives an emptiness of 60, a random value r
        /// in 0..59, and an offset of 30 - r in -29..30. If dim is CellSize the offset is zero, and
        /// if it is larger the emptiness is negative.
        /// </summary>
        public static int GetOffset(int pos, int dim)
        {
            // The early return at zero is needed because GetSimplePseudoRandom would divide by
            // zero. A negative emptiness, for example dim 360, gives -60: the long remainder stays
            // in 0..59, so the offset is -30 - r, which is -89..-30.
            var emptiness = CellSize - dim;
            if (emptiness == 0)
                return 0;
            var randomOffset = (int)GetSimplePseudoRandom((uint)pos, emptiness);
            return emptiness / 2 - randomOffset;
        }

        public static Vector2 GetOffset(MapPosStruct mapPos, Vector2 size)
        {
            // Each axis is seeded only by its own coordinate, so all cells in one column share the
            // same x shift. Sizes are truncated to int.
            return new Vector2(GetOffset(mapPos.X, (int)size.x), GetOffset(mapPos.Y, (int)size.y));
        }

        public static Vector2 GetSectorOffset(MapPosStruct mapPos)
        {
            // With the default cell size the sector size is 240, so each axis shifts by -29..30.
            return new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
        }

        public static Vector2 GetRaidLocationOffset(MapPosStruct mapPos, bool isDestroyed, int typeId, bool isStory = false, bool isAttacking = false)
        {
            return new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
        }

        public static Vector2 GetLocationOffset(MapPosStruct mapPos, MineKindId kindId, int level)
        {
            var spriteName = GetMineLocationSpriteName(kindId, level);
            if(spriteName == null)
                return default(Vector2);

            var spriteSize = GetSpriteSize(spriteName);
            // When the sprite data is missing, spriteSize is zero and dim 0 leaves the whole cell
            // as emptiness: 150 - r with r in 0..299.
            return new Vector2(GetOffset(mapPos.X, (int)spriteSize.x), GetOffset(mapPos.Y, (int)spriteSize.y));
        }

        public static Vector2 GetTowerOffset(MapPosStruct mapPost, int level)
        {
            return Vector2.zero;
        }
    }
}
