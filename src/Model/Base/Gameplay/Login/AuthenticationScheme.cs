/*
 * Bit-flag login schemes; each value owns one bit, so schemes can be combined.
 */
using System;

namespace Assets.Model.Base.Gameplay.Login
{
	[Flags]
	public enum AuthenticationScheme
	{
		GlobalId	= 0x1 << 0,
		Facebook	= 0x1 << 1,
	}
}
