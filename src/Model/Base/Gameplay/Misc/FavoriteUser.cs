/*
 * Serialized favourite-user entry: user id, favourite type and comment, under short JSON keys.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Misc {
	public class FavoriteUser {
		[JsonAttribute("u")]
		public long UserId;

		[JsonAttribute("t")]
		public FavoriteUserTypeId TypeId;

		[JsonAttribute("c")]
		public string Comment;
	}
}
