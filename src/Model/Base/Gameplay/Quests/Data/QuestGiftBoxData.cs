/*
 * Serializable picture link, display width and height, and animation flag for a quest gift box.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class QuestGiftBoxData
	{
		[Json.Json("p")]
		public string PictureUrl;

		[Json.Json("w")]
		public double Width;

		[Json.Json("h")]
		public double Height;

		[Json.Json("a")]
		public bool Animation;
	}
}
