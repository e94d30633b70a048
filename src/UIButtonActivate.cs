using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Very simple script that will activate or deactivate something when the button is clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	void OnClick()
	{
		if(target != null)
		{
			// Every click sets the same state; it never toggles.
			NGUITools.SetActive(target, state);
		}
	}
}
