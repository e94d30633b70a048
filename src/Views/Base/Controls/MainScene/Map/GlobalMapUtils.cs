/*
 * Holds the global map's layout sizes, plus helpers that turn grid coordinates into scene
 * positions, pick sprite names and atlases for locations, and shift items inside their cells. The
 * serialized sizes live on one scene instance and are read through static properties via Instance,
 * so those calls need the singleton to exist. The sprite helpers first build a name, then ask the
 * GlobalMap atlas holder for the atlas or sprite data under that name. The offsets are seeded from
 * each coordinate through a linear congruential step, so the same cell gets the same shift every
 * time.
 */
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map
{
    public class GlobalMapUtils : SingletonBehavior<GlobalMapUtils>
    {
        public bool InvertMapAxisY;
        [SerializeField] private int _cellSize = 300;
        [SerializeField] private int _emptySpaceSize = 3;
        [SerializeField] private int _mapBlockSize = 30;
        [SerializeField] private int _mapTowerCellSize = 300;

        /// <summary>
        /// Shared by every caller of GetRandomTileIndex and tied to no position. It runs 1 to 101
        /// on the first pass and 0 to 101 on each later pass.
        /// </summary>
        private static int _cnt;

        public static readonly MapPosStruct[] EmptinessPositions =
        {
            new MapPosStruct(5, 19),
            new MapPosStruct(8, 4),
            new MapPosStruct(12, 12),
            new MapPosStruct(17, 25),
            new MapPosStruct(21, 15),
            new MapPosStruct(23, 7)
        };

        /// <summary>
        /// The float product is truncated. CellSize 300 gives 240, and 301 gives 240 as well
        /// (240.8).
        /// </summary>
        public static int DefaultSectorSize
        {
            get { return (int) (CellSize*0.8f); }
        }

        public static Vector2 DefaultSectorSizeVec2
        {
            get { return new Vector2(CellSize*0.8f, CellSize*0.8f); }
        }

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

        public static int MapTowerCellSize
        {
            // This is integer division, so any _mapTowerCellSize below 30 yields 0.
            get { return Instance._mapTowerCellSize/30; }
        }

        protected override bool DestroyOnLoad
        {
            get { return false; }
        }

        public static int GetEmptinessId(int index)
        {
            // Gives 0, 1, 2 in turn for non-negative indexes. The C# remainder keeps the sign of
            // the index, so -4 gives -1.
            return index%3;
        }

        /// <summary>
        /// Returns a value in 0..|max|-1, and max must not be 0. Seed 1: 1*1103515245+12345 =
        /// 1103527590, and dividing by 65536 keeps the upper 16 bits, giving 16838. With max 60 the
        /// result is 16838 % 60 = 38. Seed 0 gives 12345/65536 = 0.
        /// </summary>
        public static uint GetSimplePseudoRandom(uint seed, int max)
        {
            // This uint arithmetic wraps modulo 2^32, so a large seed cannot overflow into an
            // exception.
            var internalRes = seed*1103515245 + 12345;
            return (uint) (((long) (ulong) (internalRes/65536))%max);
        }

        /// <summary>
        /// Position (2,3) with size 300 and offset (10,-5) gives (610, 895, 0). With InvertMapAxisY
        /// set, y becomes -895.
        /// </summary>
        public Vector3 ConvertToRealPosition(MapPosStruct pos, int size, Vector2 offset)
        {
            var result = new Vector3(pos.X*size + offset.x, pos.Y*size + offset.y);

            if (InvertMapAxisY)
            {
                result.y = -result.y;
            }
            return result;
        }

        /// <summary>
        /// Scales each axis by its own size and adds no offset. Z stays 0.
        /// </summary>
        public Vector3 ConvertToRealPosition(MapPosStruct pos, Vector2 size)
        {
            var result = new Vector3(pos.X * size.x, pos.Y * size.y);

            if (InvertMapAxisY)
            {
                result.y = -result.y;
            }
            return result;
        }

        /// <summary>
        /// The result comes only from the call count in _cnt, checked in the order 3, 5, 13, then
        /// parity. Counts 1..6 give 1, 0, 2, 0, 3, 2. Count 13 gives 5, 26 gives 4, and 39 gives 2
        /// because the %3 test comes first. The result is always in 0..5.
        /// </summary>
        public static int GetRandomTileIndex(MapPosStruct pos, int tileCount)
        {
            if (_cnt > 100)
                _cnt = -1;

            _cnt++;

            if (_cnt%3 == 0) return 2;
            if (_cnt%5 == 0) return 3;
            if (_cnt%13 == 0)
                return _cnt%2 == 0 ? 4 : 5;

            return _cnt%2 == 0 ? 0 : 1;
        }

        /// <summary>
        /// Returns Vector2.zero when there is no GlobalMap atlas holder or no sprite data under
        /// that name. Callers that size offsets from this then see a dimension of 0.
        /// </summary>
        public static Vector2 GetSpriteSize(string spriteName)
        {
            var uiSpriteData = GetSpriteDataForSprite(spriteName);
            if (uiSpriteData == null)
            {
                return Vector2.zero;
            }

            var spriteSize = new Vector2(uiSpriteData.width, uiSpriteData.height);
            return spriteSize;
        }

        /// <summary>
        /// A destroyed location wins over everything else. Otherwise a story mission picks the
        /// attacking or non-attacking tower, and anything left becomes "raid_location_" plus the
        /// id, e.g. id 4 gives "raid_location_4".
        /// </summary>
        public static string GetRaidLocationSpriteName(bool isDestroyed, int id, bool storyMission = false,
            bool attacking = true)
        {
            return isDestroyed ? "raid_location_destroyed" :
                storyMission ? attacking ? "Dark_tower" : "Light_tower" : "raid_location_" + id;
        }

        /// <summary>
        /// Takes an index into the Locations icon list from the kind's numeric value. Only Biochips
        /// adds level-1, so Biochips at level 3 picks the entry two past its kind, and level 1
        /// picks the kind's own entry.
        /// </summary>
        public static string GetMineLocationSpriteName(MineKindId kindId, int level)
        {
            return GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.Locations)[
                (int) kindId + (kindId == MineKindId.Biochips ? level - 1 : 0)];
        }

        public static UIAtlas GetMapAtlasForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            return holder != null ? holder.GetAtlas(spriteName) : null;
        }

        public static UISpriteData GetSpriteDataForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            return holder != null ? holder.GetSpriteData(spriteName) : null;
        }

        /// <summary>
        /// Both the atlas and the name come from the same sprite name. The atlas is null when no
        /// GlobalMap holder exists.
        /// </summary>
        public static void SetRaidLocationSprite(UISprite target, bool isDestroyed, int id, bool storyMission = false,
            bool attacking = true)
        {
            var spriteName = GetRaidLocationSpriteName(isDestroyed, id, storyMission, attacking);
            target.atlas = GetMapAtlasForSprite(spriteName);
            target.spriteName = spriteName;
        }

        public static void SetMineLocationSprite(UISprite target, MineKindId kind, int level)
        {
            var spriteName = GetMineLocationSpriteName(kind, level);
            target.atlas = GetMapAtlasForSprite(spriteName);
            target.spriteName = spriteName;
        }

        /// <summary>
        /// Shifts an item inside its cell by a repeatable amount seeded from its coordinate. The
        /// result falls in (-delta/2, delta/2]. With CellSize 300 and dim 240, delta is 60 and the
        /// offset lies between -29 and 30. When dim is CellSize the offset is zero, and when dim is
        /// larger delta is negative.
        /// </summary>
        public static int GetOffset(int pos, int dim)
        {
            var delta = CellSize - dim;
            // Stops here when delta is 0, because passing it as max would make
            // GetSimplePseudoRandom take a remainder by zero.
            if (delta == 0)
            {
                return 0;
            }
            // With CellSize 300, dim 240 and pos 1, delta is 60 and max is 38, so the offset is 30
            // - 38 = -8. For a negative delta the remainder stays non-negative, so delta -60 and
            // pos 1 give -30 - 38 = -68.
            var max = GetSimplePseudoRandom((uint) pos, delta);
            var offset = delta/2 - (int) max;
            return offset;
        }

        public static Vector2 GetOffset(MapPosStruct mapPos, Vector2 size)
        {
            var offset = new Vector2(GetOffset(mapPos.X, (int) size.x), GetOffset(mapPos.Y, (int)size.y));
            return offset;
        }

        public static Vector2 GetSectorOffset(MapPosStruct mapPos)
        {
            var offset = new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
            return offset;
        }

        public static Vector2 GetRaidLocationOffset(MapPosStruct mapPos, bool isDestroyed, int typeId, bool isStory = false, bool isAttacking = false)
        {
            var offset = new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
            return offset;
        }

        /// <summary>
        /// Sizes the offset from the mine sprite's own pixel size. If the sprite data is missing
        /// the size is 0, so delta becomes the full CellSize and the offset can span about half a
        /// cell either way.
        /// </summary>
        public static Vector2 GetLocationOffset(MapPosStruct mapPos, MineKindId kindId, int level)
        {
            var name = GetMineLocationSpriteName(kindId, level);
            if (name == null)
            {
                return new Vector2();
            }
            var imageSize = GetSpriteSize(name);
            var offSet = new Vector2(GetOffset(mapPos.X, (int) imageSize.x), GetOffset(mapPos.Y, (int) imageSize.y));
            return offSet;
        }

        public static Vector2 GetTowerOffset(MapPosStruct mapPost, int level)
        {
            return Vector2.zero;
        }
    }
}
