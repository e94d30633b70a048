/*
 * Adds a setter for the normalization time, writing into the same game data field that the
 * read-only base exposes.
 */
using System;

namespace Assets.Model.Base.Gameplay.Users
{
	public class NormalizationWrapper : NormalizationWrapperReadOnly
	{
		public NormalizationWrapper(User user)
			: base(user)
		{ }

		public new DateTime Time
		{
			get { return GameData.NormalizationTime; }
			set { GameData.NormalizationTime = value; }
		}
	}
}
