/*
 * Top-level alliance record. Update overwrites the scalar fields directly but merges GameData
 * through UpdatableUtils, so its nested sections run their own Update logic; CalcHash returns 0
 * for every instance.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class Alliance : IUpdatable<Alliance>
	{
		[Json("i")]
		public long Id;

		[Json("n")]
		public string Name;

		[Json("s")]
		public int SegmentId;

		[Json("p")]
		public int RatingLevelPos;

		[Json("v")]
		public double RatingValue;

		[Json("d")]
		public AllianceGameData GameData;

		public void Update(UserEditContext user, Alliance other)
		{
			Id = other.Id;
			Name = other.Name;
			RatingValue = other.RatingValue;
			RatingLevelPos = other.RatingLevelPos;
			SegmentId = other.SegmentId;

			UpdatableUtils.Update(user, ref GameData, other.GameData, null);
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
