/*
 * A long-to-double scale tagged with a minimum and maximum alliance member count, which are
 * serialized under the JSON keys x and y.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
	public class AllianceCoeffScale : Scale<long, double>
	{
		[JsonAttribute("x")]
		public int AllianceMembersCountMin;

		[JsonAttribute("y")]
		public int AllianceMembersCountMax;

		public AllianceCoeffScale()
		{
		}

		public AllianceCoeffScale(int minMembers, int maxMembers)
		{
			AllianceMembersCountMin = minMembers;
			AllianceMembersCountMax = maxMembers;
		}

		/// <summary>
		/// Adds each item of src to this scale and returns this, so calls can be chained. A null
		/// src throws ArgumentNullException.
		/// </summary>
		public AllianceCoeffScale Assign(Scale<long, double> src)
		{
			if (src == null)
			{
				throw new ArgumentNullException();
			}

			foreach (var kv in src.Items)
			{
				Add(kv.Key, kv.Value);
			}

			return this;
		}

		/// <summary>
		/// After the generic Clone, this method sets the member-count bounds on the copy
		/// explicitly.
		/// </summary>
		public AllianceCoeffScale Clone()
		{
			var copy = this.Clone<AllianceCoeffScale>();
			copy.AllianceMembersCountMin = AllianceMembersCountMin;
			copy.AllianceMembersCountMax = AllianceMembersCountMax;
			return copy;
		}
	}
}
