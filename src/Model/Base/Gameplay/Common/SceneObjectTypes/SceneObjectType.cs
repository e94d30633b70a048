/*
 * The root record for a scene object type: an id, localized texts and one optional info block per
 * aspect, covering graphics, sale, building, troops, technology, drawing, artifact, gem and
 * inventory item. The Is properties test whether a block is present, so a type's role is read from
 * which blocks the data filled.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

// ReSharper disable once CheckNamespace
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes {
    public class SceneObjectType {

        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("n")]
        public LocalizedText Name;
        [JsonAttribute("d")]
        public LocalizedText Description;
        [JsonAttribute("e")]
        public LocalizedText DescriptionExteneded;
        [JsonAttribute("gi")]
        public GraphicsTypeInfo GraphicsInfo;
        [JsonAttribute("si")]
        public SaleableTypeInfo SaleableInfo;
        [JsonAttribute("bi")]
        public BuildingTypeInfo BuildingInfo;
        [JsonAttribute("ti")]
        public TroopsTypeInfo TroopsInfo;
        [JsonAttribute("ci")]
        public TechnologyTypeInfo TechnologyInfo;
        [JsonAttribute("di")]
        public DrawingTypeInfo DrawingInfo;
        [JsonAttribute("ai")]
        public ArtifactTypeInfo ArtifactInfo;
        [JsonAttribute("mi")]
        public GemTypeInfo GemInfo;
        [JsonAttribute("ri")]
        public InventoryItemTypeInfo InventoryItemInfo;

        /// <summary>
        /// Nothing here makes the blocks exclusive, so several Is properties can be true for one
        /// type.
        /// </summary>
        public bool IsTechnology {
            get { return TechnologyInfo != null; }
        }

        public bool IsBuilding {
            get { return BuildingInfo != null; }
        }

        public bool IsTroop {
            get { return TroopsInfo != null; }
        }

        public bool IsGem {
            get { return GemInfo != null; }
        }

        public bool IsInventoryItem { get { return InventoryItemInfo != null; } }
    }
}
