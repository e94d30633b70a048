using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	/// <summary>
	/// Keys of QuestBonusesWeights.Other for the trophies that are not resources: the quest bonus
	/// type id where the trophy has one (a temporal worker is weighted as a worker), and for the two
	/// troops boosts the ids after the last quest bonus type.
	/// </summary>
	public enum TrophiesWeights
	{
		Experience = (int)QuestBonusTypeId.Experience,
		SkillPoints = (int)QuestBonusTypeId.SkillPoints,
		TemporalWorker = (int)QuestBonusTypeId.Worker,
		VipPoints = (int)QuestBonusTypeId.VipPoints,
		Unit1 = (int)QuestBonusTypeId.ResourcesConstructionItems + 1,
		Unit2 = (int)QuestBonusTypeId.ResourcesConstructionItems + 2
	}
}
