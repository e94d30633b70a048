/*
 * JSON payload of an effect item: the effect type, a time in seconds, a Power that may be null,
 * and the target type.
 */
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketEffectData
    {
        [JsonAttribute("e")]
        public EffectTypeId TypeId;

        [JsonAttribute("d")]
        public double TimeSeconds;

        [JsonAttribute("p")]
        public double? Power;

        [JsonAttribute("t")]
        public EffectTargetTypeId TargetType;
    }
}
