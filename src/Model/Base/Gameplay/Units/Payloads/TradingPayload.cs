/*
 * Describes caravans sent for trading: how many, their speed, and the resources and drawing part
 * they carry. IsEqual compares two payloads by their serialized JSON strings, so a difference in
 * any serialized field makes them unequal.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Technologies;
using Json;

namespace Assets.Model.Base.Gameplay.Units.Payloads
{
	public class TradingPayload
	{
		[JsonAttribute("c")] public int NumberOfCaravans;
		[JsonAttribute("s")] public double CaravanSpeed;
		[JsonAttribute("r")] public Resources Resources;
		[JsonAttribute("d")] public DrawingPart DrawingPart;

		public bool IsEqual(TradingPayload p)
		{
			return JsonMain.ToJsonStr(this, false) == JsonMain.ToJsonStr(p, false);
		}
	}
}
