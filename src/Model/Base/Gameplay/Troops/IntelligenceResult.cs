/*
 * Carries an intelligence report: a troops set and resources, each under a one-letter JSON key.
 */
using Json;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay.Battle;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class IntelligenceResult
	{
		[JsonAttribute("i")]
		public Troops Troops;
		
		[JsonAttribute("c")]
		public Common.Resources Resources;
	}	
}
