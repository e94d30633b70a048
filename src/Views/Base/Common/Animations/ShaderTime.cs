/*
 * Each frame sends every material on the listed renderers a Vector4 (t/20, t, 2t, 3t), where t is
 * Time.time wrapped by MaxPeriod.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	public class ShaderTime : MonoBehaviour
	{
		public Renderer[] RendererToSetTime;
		public string     ShaderTimeName = "Time";
		public float      MaxPeriod      = 1;

		protected void Update()
		{
			var time = Time.time;
			time %= MaxPeriod;

			var timeVector = new Vector4(time/20, time, time*2, time*3);
			foreach (var renderer in RendererToSetTime)
			{
				foreach (var material in renderer.materials)
				{
					material.SetVector(ShaderTimeName, timeVector);
				}
			}
		}
	}
}
