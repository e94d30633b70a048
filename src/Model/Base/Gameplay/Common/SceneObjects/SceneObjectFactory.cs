using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects {
    /// <summary>
    /// Makes objects that are not on the server yet (Id -1): purchases before they are sent, and
    /// items the client adds itself.
    /// </summary>
    public static class SceneObjectFactory {
        private static SceneObject Make(SceneObjectType type) {
            return new SceneObject {
                Id = -1,
                Type = type,
                ConstructionInfo = new ConstructionObjInfo()
            };
        }

        /// <summary>
        /// A building to be placed; without a slot it stands in none (-1).
        /// </summary>
        public static SceneObject MakeBuyingBuilding(SceneObjectType type, int slotId = -1) {
            var so = Make(type);
            so.GraphicsInfo = new GraphicsObjInfo { SlotId = slotId };
            so.BuildingInfo = new BuildingObjInfo();
            return so;
        }

        public static SceneObject MakeBuyingTechnology(SceneObjectType type) {
            var so = Make(type);
            so.TechnologyInfo = new TechnologyObjInfo();
            return so;
        }

        public static SceneObject MakeBuyingTroops(SceneObjectType type, int count = 1) {
            var so = Make(type);
            so.TroopsInfo = new TroopsObjInfo { Count = count };
            return so;
        }

        /// <summary>
        /// A drawing with none of its parts yet.
        /// </summary>
        public static SceneObject MakeDrawing(int typeId) {
            var type = StaticData.GetObjectType(typeId);
            var so = Make(type);
            so.TypeId = typeId;
            so.DrawingInfo = new DrawingObjInfo {
                DrawingParts = new int[type != null && type.DrawingInfo != null ? type.DrawingInfo.PartsCount : 0]
            };
            return so;
        }

        /// <summary>
        /// An inventory item at its first level, issued at time into a slot, usable from the given
        /// user level. The caller sets its type.
        /// </summary>
        public static SceneObject MakeInventoryChestItem(int userLevel, int slotId, DateTime time, bool isSealed) {
            return new SceneObject {
                Id = -1,
                ConstructionInfo = new ConstructionObjInfo { Level = 1 },
                InventoryItemInfo = new InventoryItemObjInfo {
                    SlotId = slotId,
                    IssueTime = time,
                    Sealed = isSealed,
                    MinUserLevel = userLevel
                }
            };
        }
    }
}
