/*
 * Particle emission is turned on by Action and off when the mark equals DisableMark. The module is
 * cached in Awake only when a system is assigned, which is why both handlers check for it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class ParticlesEmissionController : SingleTimelineAction
	{
		public string DisableMark;
		public ParticleSystem ParticleSystem;
		
		private ParticleSystem.EmissionModule _emissionModule;

		protected override void Awake()
		{
			if (ParticleSystem != null)
			{
				_emissionModule = ParticleSystem.emission;
			}
		}

		public override void DoAction(string mark)
		{
			// The base handling runs first; the disable check follows.
			base.DoAction(mark);
			if (DisableMark == mark)
			{
				DisableAction();
			}
		}

		private void DisableAction()
		{
			if(ParticleSystem != null)
			{
				_emissionModule.enabled = false;
			}
		}

		protected override void Action()
		{
			if (ParticleSystem != null)
			{
				_emissionModule.enabled = true;
			}
		}
	}
}
