/*
 * Pairs a robbery status with resources, each under a one-letter JSON key.
 */
using Json;
using Assets.Model.Base.Common;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class RobberyResult
	{
		[JsonAttribute("s")]
		public RobberyStatus Status;
		
		[JsonAttribute("r")]
		public Common.Resources Resources;
	}
}
