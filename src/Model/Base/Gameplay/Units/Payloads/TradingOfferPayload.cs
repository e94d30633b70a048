/*
 * Identifies a trading offer by its owner's user id and the offer id.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Units.Payloads
{
	public class TradingOfferPayload
	{
		[JsonAttribute("i")] public long OfferOwnerId;
		[JsonAttribute("o")] public long OfferId;
	}
}
