/*
 * Serialized free-gift data: each gift records the sender's social id, the resources given, a
 * social request id, a bonus flag and its creation time as both a string and a DateTime.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Misc.FreeGifts {

	public class FreeGift {
		[JsonAttribute("f")]
		public string FromSocialId;

		public string FromSocialIdType;

		[JsonAttribute("r")]
		public Resources Resources;

		[JsonAttribute("i")]
		public string SocialRequestId;

		[JsonAttribute("t")]
		public string DateCreated;

		[JsonAttribute("b")]
		public Boolean Bonus;
		
		[JsonAttribute("dt")]
		public DateTime DateCreatedRaw;
	}



	/// <summary>
	/// Per-user gift state: pending gifts, social ids already sent a gift today, the count accepted
	/// today and a base production rate.
	/// </summary>
	public class FreeGiftsInfo {
		[JsonAttribute("g")]
		public List<FreeGift> Gifts;

		[JsonAttribute("s")]
		public List<string> SentToSocialIdsToday;

		[JsonAttribute("t")]
		public int AcceptedToday;
		
		[JsonAttribute("b")]
		public Resources BaseProductionRate;
	}

}
