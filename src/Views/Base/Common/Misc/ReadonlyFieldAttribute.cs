/*
 * Marker inspector attribute with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Attributes 
{
	public class ReadonlyFieldAttribute : PropertyAttribute {}
}
