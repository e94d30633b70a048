/*
 * Action sets the assigned particle system's emission rate to the constant Rate, using the module
 * cached in Awake.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class ParticlesRateController : SingleTimelineAction
	{
		public ParticleSystem ParticleSystem;
		public float Rate;

		private ParticleSystem.EmissionModule _emissionModule;

		protected override void Awake()
		{
			if (ParticleSystem != null)
			{
				_emissionModule = ParticleSystem.emission;
			}
		}

		protected override void Action()
		{
			if (ParticleSystem != null)
			{
				// A MinMaxCurve built from one float is a constant rate.
				_emissionModule.rate = new ParticleSystem.MinMaxCurve(Rate);
			}
		}
	}
}
