/*
 * Static character list; Get returns the first character with the id, or null when none matches or
 * the list is absent.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticCharacterData {
		[Json.Json("c")]
		public List<CharacterInfo> Characters;

		public CharacterInfo Get(int id) {
			if (Characters == null) {
				return null;
			}
			return Characters.FirstOrDefault(x => x.Id == id);
		}
	}
}
