/*
 * Static avatar entry that holds only an index, read from JSON key i.
 */
using System;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class AvatarInfo {
		[Json.Json("i")] public int Index;
	}
}
