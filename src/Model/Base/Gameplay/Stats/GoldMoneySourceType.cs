namespace Assets.Model.Base.Gameplay.Stats
{
    /// <summary>
    /// The sign carries meaning: negative values are spending of gold money and positive values are
    /// income. Zero matches no member.
    /// </summary>
    public enum GoldMoneySourceType
    {
        /// <summary>
        /// Spending values count down from -1 to -32 without gaps. New spending kinds should take
        /// -33.
        /// </summary>
        TroopsPurchaseOrUpgrade = -1, //Покупка/улучшение юнитов
        BuildingPurchaseOrUpgrade = -2, //Покупка/улучшение построек
        TechnologyPurchaseOrUpgrade = -3, //Покупка/улучшение технологий
        DefensiveOrDecorPurchase = -4, //НРС/декор
        Boost = -5, //Ускоритель
        BoostInstantBuilding = -6, //Использование ускорителя в постройке зданий
        BoostInstantTechnology = -7, //Использование ускорителя в улучшении технологий
        BoostInstantTroopsOrder = -8, //Использование ускорителя в постройке юнитов (текущий заказ)
        BoostInstantTroopsQueue = -9, //Использование ускорителя в постройке юнитов (очередь)
        BoostResourcesTitanite = -10, //Ускорение по производству Титанита
        BoostResourcesUranium = -11, //Ускорение по производству Урана
        BoostResourcesMoney = -12, //Ускорение по производству Богатства
        BoostResourcesConsumptionTitanite = -13, //Уменьшение потребления Титанита юнитами
        BoostResourcesConsumptionUranium = -14, //Уменьшение потребления Урана юнитами
        BoostResourcesConsumptionMoney = -15, //Уменьшение потребления Богатства юнитами
        TroopsResurrection = -16, //Воскрешение войск
        PurchaseInBlackMarket = -17, //Покупки на черном рынке
        AllianceCreation = -18, //Создании альянса
        ArtifactStorageSlotPurchase = -19, //Покупка арт слота
        ArtifactActiveSlotPurchase = -20, //Покупка активного артслота
        SectorExtension = -21, //Расширение сектора 21
        InstantTroopsReturn = -22, //Мгновенный возврат войск
        ConstructionWorkers = -23, //Наём доп. рабочего
        AllianceExtension = -24, //Расширение альянса
        DrawingPurchase = -25, //Покупка чертежа
        AllianceRename = -26, //Переименование альянса
        TowerUpgrade = -27, //Увеличение башни
        FlagPurchase = -28, // Покупка флага 28
        SkillTreeDiscard = -29, //Сброс навыков 29
        ResourceConversion = -30, //Конвертер 30
        BlackMarketItem = -31, //Черный рынок
        DailyQuestBoost = -32, //Обновление задания
        /// <summary>
        /// Income values run 1 to 12. New income kinds should take 13.
        /// </summary>
        Quest = 1, // Выполнения заданий
        BankPurchase = 2, // Пополнения из банка
        WeeklyBonus = 3, // Недельного бонуса игрока
        TopRating = 4, // Выполнения топовых рейтингов
        FriendsInvitation = 5, // Приглашения друзей
        CollectionFromMine = 6, // За добычу с локаций
        Npp = 7, // Приглашения друзей в Nc
        TrialPay = 8, // TrialPay
        Compensation = 9, // Компенсации
        Refund = 10, // Возвраты стоимости
        PersonalAchievement = 11,
        LevelUp = 12,
    }
}
