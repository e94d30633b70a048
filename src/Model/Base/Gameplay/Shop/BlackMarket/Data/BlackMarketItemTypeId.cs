namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// ItemsWithoutData is -1 and 8 is unused. Neither is a normal category, so do not assume the
    /// values are contiguous from 0.
    /// </summary>
    public enum BlackMarketItemTypeId
    {
        ResourceItems = 0,
        InventoryChestItems = 1,
        UpgradePackItems = 2, // "Акселераторы апгрейдов"
        ResourceBoostItems = 3, // "Бустеры по производству ресурсов"
        ResourceConsumptionItems = 4, // "Бустеры по затратам ресурсов юнитами"
        BoostItems = 5, // "Ускорители"
        GemChestItems = 6, // "Укрепления"
        GemRemovalItems = 7, // "Уничтожители укреплений"
        VipActivatorItems = 9, // "ВИП-активаторы"
        VipPointItems = 10, // "ВИП-очки"
        UpdateSectorItems = 11, //Услуги сектора
        DiscardSkillItems = 12, //Навыкосброс
        AdditionalRobberyItems = 13, //Дополнительные грабежи
        SlotActivatorItems = 14, //Слоты активаторов
        ConstructionPointItems = 15, //Очки строительства
        ConstructionWorkerItems = 16, //Дополнительные рабочие
        InventoryKeyItems = 17, //Наборы апов
        StaticBonusPackItems = 18, //Бонусы за выполнение миссий
        SectorTeleportItems = 19, //Телепорт
        InventoryItems = 20, //Инвентарь
        CancelUnitItems = 21, //Отмена приказов
        ResetDailyItems = 22, //Сброс дейликов
        EffectItems = 23, //Эффекты
        BluelightBonusItems = 24, //BluelightBonusPack
        AdditionalRaidLocationsItems = 25, //Дополнительные локации для грабежа
        ItemsWithoutData = -1
    }
}
