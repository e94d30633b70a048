/*
 * A proposal of a known-alliance type, with its date.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class KnownAllianceProposal
	{
		[Json("t")]
		public KnownAllianceType Type;

		[Json("d")]
		public DateTime Date;
	}
}
