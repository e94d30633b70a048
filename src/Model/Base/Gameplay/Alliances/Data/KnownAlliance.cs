/*
 * A relation with another alliance, tracked by that alliance's id, with three optional phase
 * objects: initiating, active and terminating. The initiating and terminating phases each carry a
 * Cancelling flag. Termination also records the date, which alliance ended the relation and
 * whether it was confirmed.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class KnownAllianceStateInitiating
	{
		[Json("t")]
		public KnownAllianceType Type;

		[Json("d")]
		public DateTime? InitiatedDate;

		[Json("c")]
		public bool Cancelling;
	}

	public class KnownAllianceStateActive
	{
		[Json("t")]
		public KnownAllianceType Type;

		[Json("d")]
		public DateTime? ActivatedDate;
	}

	public class KnownAllianceStateTerminating
	{
		[Json("d")]
		public DateTime TerminationDate;

		[Json("t")]
		public long TerminatorAllianceId;

		[Json("c")]
		public bool Confirmed;

		[Json("b")]
		public bool Cancelling;
	}

	public class KnownAlliance
	{
		[Json("a")]
		public long AllianceId;

		[Json("i")]
		public KnownAllianceStateInitiating InitiatingState;

		[Json("c")]
		public KnownAllianceStateActive ActiveState;

		[Json("d")]
		public KnownAllianceStateTerminating TerminatingState;
	}
}
