namespace Assets.Model.Base.Gameplay.Skills
{
    /// <summary>
    /// None is 0 and marks the absence of an effect. Real effects are numbered 1 to 10 with no
    /// gaps.
    /// </summary>
    public enum SkillEffectTypeId
    {
        None = 0,
        TroopsMovementSpeed = 1, // "Скорость перемещения войск"
        TroopsTrainingSpeed = 2, // "Скорость обучения войск"
        TroopsResourcesConsumtion = 3, // "Потребление ресурсов войсками"
        TechnologyResearchSpeed = 4, // "Скорость изучения технологий"
        CyborgsCount = 5, // "Количество киборгов"
        BuildingRepairSpeed = 6, // "Скорость ремонта строений"
        OccupiedLocationsLimit = 7, // "Количество занимаемых локаций"
        /// <summary>
        /// The label talks about research speed, but the enum name says cost. Use the name when
        /// deciding what this value means.
        /// </summary>
        MutationCost = 8, // "Скорость исследования мутации"
        BattleExperience = 9, // "Боевой опыт"
        AdditionalRobberyCount = 10, // "Количество доступных грабежей"
    }
}
