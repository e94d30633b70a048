/*
 * Sentinel type with a single shared instance, used as a type argument meaning no request or
 * response value.
 */
using System;

namespace Assets.Model.Base.Network.GameServer
{
	public sealed class Void
	{
		private Void() {}

		public static readonly Void Instance = new Void();
	}
}
