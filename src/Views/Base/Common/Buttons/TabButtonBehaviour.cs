/*
 * Calls the Click delegate when OnClick runs; does nothing without one.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public class TabButtonBehaviour : MonoBehaviour
	{
		public Action Click;

		private void OnClick()
		{
			if (Click != null)
				Click();
		}
	}
}
