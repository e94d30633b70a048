/*
 * Base for tab buttons; TabManager sets IsSelected, and subclasses override it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public abstract class BaseTabButton : MonoBehaviour
	{
		public virtual bool IsSelected { get; set; }
	}
}
