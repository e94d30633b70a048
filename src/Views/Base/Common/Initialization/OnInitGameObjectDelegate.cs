/*
 * Callback shape taking one GameObject; it is the type of IItemPostInitProvider's ItemPostInit
 * event.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Initialization
{
	public delegate void OnInitGameObjectDelegate(GameObject target);
}
