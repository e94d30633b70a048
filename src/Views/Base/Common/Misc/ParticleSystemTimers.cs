/*
 * Start runs as a coroutine that turns emission off after DisableAfter seconds and on again after
 * ReEnable seconds. It repeats while DisableAfter stays positive; with DisableAfter 0 it makes one
 * pass.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc 
{
	[RequireComponent(typeof(ParticleSystem))]
	public class ParticleSystemTimers : MonoBehaviour
	{
		public int DisableAfter;
		public int ReEnable;

		private ParticleSystem _ps;

		protected IEnumerator Start()
		{
			_ps = GetComponent<ParticleSystem>();
			do
			{

				if (DisableAfter > 0)
				{
					yield return new WaitForSeconds(DisableAfter);
					_ps.enableEmission = false;
				}
				if (ReEnable > 0)
				{
					yield return new WaitForSeconds(ReEnable);
					_ps.enableEmission = true;
				}
				
			} while (DisableAfter > 0);
		}
	}
}
