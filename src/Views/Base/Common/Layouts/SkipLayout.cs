/*
 * Empty component with no members, holding no data or behaviour.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
	public class SkipLayout : MonoBehaviour
	{
	
	}
}
