/*
 * Coroutine that turns emission off after DisableAfter seconds and back on after ReEnable seconds,
 * repeating while DisableAfter is positive. With DisableAfter at 0 it makes at most one pass.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	[RequireComponent(typeof(ParticleSystem))]
	public class ParticleSystemTimers : MonoBehaviour
	{
		private ParticleSystem.EmissionModule _emissionModule;
		public int DisableAfter;
		public int ReEnable;

		protected IEnumerator Start()
		{
			_emissionModule = GetComponent<ParticleSystem>().emission;
			do
			{
				if (DisableAfter > 0)
				{
					yield return new WaitForSeconds(DisableAfter);
					_emissionModule.enabled = false;
				}

				if (ReEnable > 0)
				{
					yield return new WaitForSeconds(ReEnable);
					_emissionModule.enabled = true;
				}
			} while (DisableAfter > 0);
		}
	}
}
