/*
 * Holds how a scene object type is drawn: image and preview URLs, position, optional size and shop
 * weight, and per-level frame, atlas and offset data. GetLevelInfo returns the exact level entry
 * when there is one and otherwise falls back to a nearby defined level.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class GraphicsTypeInfo {
        [JsonAttribute("u")]
        public string Url;
        [JsonAttribute("p")]
        public string PreviewUrl;
        [JsonAttribute("x")]
        public int X;
        [JsonAttribute("y")]
        public int Y;
        [JsonAttribute("sx")]
        public int? SizeX;
        [JsonAttribute("sy")]
        public int? SizeY;
        [JsonAttribute("sw")]
        public int? ShopWeight;
        [JsonAttribute("li")]
        public Dictionary<int, GraphicsLevelInfo> LevelDictionary;
    }

    public class GraphicsLevelInfo
    {
        [JsonAttribute("u")]
        public string FrameName;
        [JsonAttribute("p")]
        public string AtlasName;
        [JsonAttribute("ox")]
        public int? OffsetX;
        [JsonAttribute("oy")]
        public int? OffsetY;
        [JsonAttribute("bx")]
        public int? BrokenOffsetX;
        [JsonAttribute("by")]
        public int? BrokenOffsetY;
    }

    public static class GraphicsTypeInfoExtension
    {
        public static GraphicsLevelInfo GetLevelInfo(this GraphicsTypeInfo info, int level)
        {
            if (info.LevelDictionary == null)
                return null;

            GraphicsLevelInfo levelInfo;
            if (info.LevelDictionary.TryGetValue(level, out levelInfo))
                return levelInfo;

            // Without an exact key, the keys are sorted ascending and the loop keeps the highest
            // key not above level. It starts from the lowest key, so a level below every key still
            // gets the lowest entry. Example: with keys 1, 5 and 10, level 7 gives 5 and level 0
            // gives 1.
            var levels = info.LevelDictionary.Keys.ToList();
            levels.Sort();

            int closestLevel = levels[0];
            for (int i = 1; i < levels.Count; i++)
            {
                if (level >= levels[i])
                {
                    closestLevel = levels[i];
                }
            }
            return info.LevelDictionary[closestLevel];
        }
    }

}
