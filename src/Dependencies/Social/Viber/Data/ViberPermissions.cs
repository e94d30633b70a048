/*
 * Combinable permission flags; All is the three single bits together, value 7.
 */
using System;
namespace Assets.Dependencies.Social.Viber.Data
{
	[Flags]
	public enum ViberPermissions
	{
		None = 0,
		GetFriendsList = 1 << 0,
		SendMessage = 1 << 1,
		GetProfile = 1 << 2,
		All = 1 << 0 | 1 << 1 | 1 << 2,
	}
}
