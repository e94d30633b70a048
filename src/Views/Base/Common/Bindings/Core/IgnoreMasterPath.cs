/*
 * Marker component carrying a single count, IgnoreCount, defaulting to 1; it has no behaviour of
 * its own.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core {
public class IgnoreMasterPath : MonoBehaviour {
	public int IgnoreCount = 1;
}
}
