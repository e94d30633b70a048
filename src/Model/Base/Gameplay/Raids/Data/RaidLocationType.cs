/*
 * Static description of a raid location type. RaidLocation.Type finds it by TypeId, and its KindId
 * backs RaidLocation.KindId.
 */
using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocationType
    {
        [Json.Json("i")]
        public RaidLocationTypeId Id;
        [Json.Json("n")]
        public LocalizedText Name;
        [Json.Json("d")]
        public LocalizedText Description;
        [Json.Json("k")]
        public RaidLocationKindId KindId;
        [Json.Json("p")]
        public string PictureUrl;
        [Json.Json("sx")]
        public int SizeX;
        [Json.Json("sy")]
        public int SizeY;
    }
}
