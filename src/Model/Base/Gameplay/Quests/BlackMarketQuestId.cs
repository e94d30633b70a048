/*
 * Fixed quest prototype ids for the chest-opening and gem-crafting black market quests.
 */
namespace Assets.Model.Base.Gameplay.Quests
{
	public class BlackMarketQuestId
	{
		public const int OpenChestQuestPrototypeId = 220000;
		public const int GemCraftQuestPrototypeId = 220001;
	}
}
