/*
 * Shows the device's raw accelerometer reading on this object's text adapter, rewritten every
 * frame.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	public class TestAcceleration : MonoBehaviour
	{
		UITextAdapter _label;

		void Start()
		{
			_label = GetComponent<UITextAdapter>();
		}

		void Update()
		{
			var rawAcceleration = Input.acceleration;
			// A field width of 1 adds no padding, so each axis prints in default number format.
			_label.text = string.Format("x: {0,1}\ny: {1,1}\nz: {2,1}", rawAcceleration.x, rawAcceleration.y,
				rawAcceleration.z);
		}
	}
}
