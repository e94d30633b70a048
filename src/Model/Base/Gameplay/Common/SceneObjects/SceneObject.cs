using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects {
    /// <summary>
    /// One object the user owns: a building, technology, troops, drawing, artifact, gem or
    /// inventory item. Its type comes from static data by TypeId; the info parts that are not null
    /// hold the object's own state. An object placed locally has Id -1 until the server names it.
    /// </summary>
    public class SceneObject : INConstructible, IUpdatable<SceneObject>, ICacheEntity<long> {
        [JsonAttribute("i")]
        public long Id;
        [JsonAttribute("t")]
        public int TypeId;
        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionInfo;
        [JsonAttribute("g")]
        public GraphicsObjInfo GraphicsInfo;
        [JsonAttribute("b")]
        public BuildingObjInfo BuildingInfo;
        [JsonAttribute("h")]
        public TechnologyObjInfo TechnologyInfo;
        [JsonAttribute("r")]
        public TroopsObjInfo TroopsInfo;
        [JsonAttribute("d")]
        public DrawingObjInfo DrawingInfo;
        [JsonAttribute("a")]
        public ArtifactObjInfo ArtifactInfo;
        [JsonAttribute("m")]
        public GemObjInfo GemInfo;
        [JsonAttribute("v")]
        public InventoryItemObjInfo InventoryItemInfo;

        private SceneObjectType _type;

        /// <summary>
        /// Looked up again whenever TypeId changed; setting it changes TypeId and queues the
        /// type-changed event.
        /// </summary>
        [JsonSkip]
        public SceneObjectType Type {
            get {
                if (_type == null || _type.Id != TypeId)
                    _type = StaticData.GetObjectType(TypeId);
                return _type;
            }
            set {
                bool changed = value == null || value.Id != TypeId;
                _type = value;
                if (value != null) TypeId = value.Id;
                if (changed && ConstructionInfo != null) ConstructionInfo.Constructable.OnTypeChanged.Enqueue();
            }
        }

        long ICacheEntity<long>.Key {
            get { return Id; }
        }

        ConstructionObjInfo INConstructible.ConstructionInfo {
            get { return ConstructionInfo; }
            set { ConstructionInfo = value; }
        }

        [JsonSkip]
        public int Level {
            get { return ConstructionInfo == null ? 0 : ConstructionInfo.Level; }
        }

        /// <summary>
        /// The object's existence values by power id or ExistenceProperty: its upgrades, at its
        /// level, and an inventory item's powers, at theirs.
        /// </summary>
        [JsonSkip]
        public Dictionary<long, int> Existence {
            get {
                var existence = new Dictionary<long, int> { { (long)ExistenceProperty.Upgraded, Level } };
                foreach (var power in InventoryItemInfo.PowerLevels) existence.Add(power.Key, power.Value);
                return existence;
            }
        }

        [JsonSkip]
        public bool InProgress {
            get { return ConstructionInfo != null && ConstructionInfo.IsInProgress; }
        }

        /// <summary>
        /// Construction or upgrade under way (not a destruction).
        /// </summary>
        public bool BuildingInProgress() {
            return InProgress && !ConstructionInfo.IsDestruction;
        }

        public bool DestructionInProgress() {
            return InProgress && ConstructionInfo.IsDestruction;
        }

        [JsonSkip]
        public bool IsBuilt {
            get { return Level > 0; }
        }

        [JsonSkip]
        public bool IsBuilding {
            get { return Type != null && Type.IsBuilding; }
        }

        [JsonSkip]
        public bool IsTechnology {
            get { return Type != null && Type.IsTechnology; }
        }

        [JsonSkip]
        public bool IsTroops {
            get { return Type != null && Type.IsTroop; }
        }

        [JsonSkip]
        public bool IsInventoryItem {
            get { return Type != null && Type.IsInventoryItem; }
        }

        /// <summary>
        /// Number of levels the type can be bought or built to.
        /// </summary>
        [JsonSkip]
        public int MaxLevel {
            get {
                var type = Type;
                if (type == null) return 0;
                if (type.SaleableInfo != null) return type.SaleableInfo.LevelsCount;
                if (type.BuildingInfo != null && type.BuildingInfo.LevelInfos != null) return type.BuildingInfo.LevelInfos.Length;
                return 0;
            }
        }

        /// <summary>
        /// The level the next purchase or upgrade leads to, or -1 past the last one (its callers test NextLevel < 0).
        /// </summary>
        [JsonSkip]
        public int NextLevel {
            get { return Level < MaxLevel ? Level + 1 : -1; }
        }

        [JsonSkip]
        public bool IsUpgradeable {
            get { return !InProgress && NextLevel > 0; }
        }

        /// <summary>
        /// Purchase terms of the next level, or null past the last one.
        /// </summary>
        [JsonSkip]
        public SaleableLevelInfo SaleableInfo {
            get {
                var type = Type;
                return type == null || type.SaleableInfo == null || type.SaleableInfo.LevelInfos == null
                    ? null
                    : type.SaleableInfo.GetLevelInfo(NextLevel);
            }
        }

        /// <summary>
        /// What the type and its next level require to be bought.
        /// </summary>
        [JsonSkip]
        public IEnumerable<RequiredObject> RequiredObjects {
            get {
                var type = Type;
                var result = Enumerable.Empty<RequiredObject>();
                if (type != null && type.SaleableInfo != null && type.SaleableInfo.RequiredObjects != null)
                    result = result.Concat(type.SaleableInfo.RequiredObjects);
                var level = SaleableInfo;
                if (level != null && level.RequiredObjects != null)
                    result = result.Concat(level.RequiredObjects);
                return result;
            }
        }

        [JsonSkip]
        public Buyable Buyable {
            get { return ConstructionWrapperReadOnly.GetBuyable(this); }
        }

        /// <summary>
        /// Building data of the current level, or null.
        /// </summary>
        public BuildingLevelInfo GetBuildingLevelInfo() {
            var type = Type;
            return type == null || type.BuildingInfo == null || type.BuildingInfo.LevelInfos == null
                ? null
                : type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(Level);
        }

        /// <summary>
        /// Time until the building's own storage is full at its production rate; zero when full,
        /// and when it has no storage or does not produce.
        /// </summary>
        public TimeSpan GetLocalStorageFullTime() {
            var info = GetBuildingLevelInfo();
            if (info == null || info.LocalStorageLimit == null || info.Resources == null) return TimeSpan.Zero;

            var limit = info.LocalStorageLimit.GetAny();
            var stored = BuildingInfo == null || BuildingInfo.LocalStorage == null ? 0 : BuildingInfo.LocalStorage.GetAny();
            if (stored >= limit) return TimeSpan.Zero;

            var perHour = info.Resources.GetAny() * AppModel.Settings.Features.LocalStorage.LocalStorageFactor;
            if (perHour <= 0) return TimeSpan.Zero;
            return TimeSpan.FromHours((limit - stored) / perHour);
        }

        /// <summary>
        /// Takes the server's id and type and merges each info part in place.
        /// </summary>
        public void Update(UserEditContext user, SceneObject other) {
            Id = other.Id;
            if (TypeId != other.TypeId) {
                TypeId = other.TypeId;
                if (ConstructionInfo != null) ConstructionInfo.Constructable.OnTypeChanged.Enqueue();
            }
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
            UpdatableUtils.Update(user, ref GraphicsInfo, other.GraphicsInfo);
            UpdatableUtils.Update(user, ref BuildingInfo, other.BuildingInfo);
            UpdatableUtils.Update(user, ref TechnologyInfo, other.TechnologyInfo);
            UpdatableUtils.Update(user, ref TroopsInfo, other.TroopsInfo);
            UpdatableUtils.Update(user, ref DrawingInfo, other.DrawingInfo);
            UpdatableUtils.Update(user, ref ArtifactInfo, other.ArtifactInfo);
            UpdatableUtils.Update(user, ref GemInfo, other.GemInfo);
            UpdatableUtils.Update(user, ref InventoryItemInfo, other.InventoryItemInfo);
        }

        public int CalcHash() {
            unchecked {
                int hash = Id.GetHashCode();
                hash = hash * 397 ^ TypeId;
                hash = hash * 397 ^ (ConstructionInfo == null ? 0 : ConstructionInfo.CalcHash());
                hash = hash * 397 ^ (GraphicsInfo == null ? 0 : GraphicsInfo.CalcHash());
                hash = hash * 397 ^ (BuildingInfo == null ? 0 : BuildingInfo.CalcHash());
                hash = hash * 397 ^ (TechnologyInfo == null ? 0 : TechnologyInfo.CalcHash());
                hash = hash * 397 ^ (TroopsInfo == null ? 0 : TroopsInfo.CalcHash());
                hash = hash * 397 ^ (DrawingInfo == null ? 0 : DrawingInfo.CalcHash());
                hash = hash * 397 ^ (ArtifactInfo == null ? 0 : ArtifactInfo.CalcHash());
                hash = hash * 397 ^ (GemInfo == null ? 0 : GemInfo.CalcHash());
                hash = hash * 397 ^ (InventoryItemInfo == null ? 0 : InventoryItemInfo.CalcHash());
                return hash;
            }
        }
    }
}
