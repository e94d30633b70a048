/*
 * Describes one sector expansion step as a side length, a resource price and a required number of
 * friends, with value equality over all three.
 */
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
	public class SectorExtension
	{
		[JsonAttribute("x")]
		public int SideLength;

		[JsonAttribute("p")]
		public Resources Price;

		[JsonAttribute("f")]
		public int RequiredFriends;

		public SectorExtension()
		{
		}

		public SectorExtension(int sideLength, Resources price, int requiredFriends)
		{
			SideLength = sideLength;
			Price = price;
			RequiredFriends = requiredFriends;
		}

		public bool Equals(SectorExtension other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// All three fields must match; a null other gives false, and the same instance gives
			// true before any field is read.
			return SideLength == other.SideLength && Price.Equals(other.Price) && RequiredFriends.Equals(other.RequiredFriends);
		}
	}
}
