namespace Assets.Model.Base.Gameplay.Troops
{
    /// <summary>
    /// Values 1 to 99 are dense. Later units take 9000 and up, out of declaration order:
    /// StrategyUnit9 is 9005 but is declared before IncubatorUnit2Mutant at 99.
    /// </summary>
    public enum TroopsTypeId
    {
        /// <summary>
        /// The four base families run in blocks of four: Infantry 1 to 4, Armored 5 to 8, Artillery
        /// 9 to 12 and Air 13 to 16. Their Gold forms add 16, so InfantryUnit1Gold is 17.
        /// </summary>
        InfantryUnit1 = 1, // "Пехота 1"
        InfantryUnit2 = 2, // "Пехота 2"
        InfantryUnit3 = 3, // "Пехота 3"
        InfantryUnit4 = 4, // "Пехота 4"
        ArmoredUnit1 = 5, // "Бронетехника 1"
        ArmoredUnit2 = 6, // "Бронетехника 2"
        ArmoredUnit3 = 7, // "Бронетехника 3"
        ArmoredUnit4 = 8, // "Бронетехника 4"
        ArtilleryUnit1 = 9, // "Артиллерия 1"
        ArtilleryUnit2 = 10, // "Артиллерия 2"
        ArtilleryUnit3 = 11, // "Артиллерия 3"
        ArtilleryUnit4 = 12, // "Артиллерия 4"
        AirUnit1 = 13, // "Авиация 1"
        AirUnit2 = 14, // "Авиация 2"
        AirUnit3 = 15, // "Авиация 3"
        AirUnit4 = 16, // "Авиация 4"
        InfantryUnit1Gold = 17, // "Пехота 1 Золотой"
        InfantryUnit2Gold = 18, // "Пехота 2 Золотой"
        InfantryUnit3Gold = 19, // "Пехота 3 Золотой"
        InfantryUnit4Gold = 20, // "Пехота 4 Золотой"
        ArmoredUnit1Gold = 21, // "Бронетехника 1 Золотой"
        ArmoredUnit2Gold = 22, // "Бронетехника 2 Золотой"
        ArmoredUnit3Gold = 23, // "Бронетехника 3 Золотой"
        ArmoredUnit4Gold = 24, // "Бронетехника 4 Золотой"
        ArtilleryUnit1Gold = 25, // "Артиллерия 1 Золотой"
        ArtilleryUnit2Gold = 26, // "Артиллерия 2 Золотой"
        ArtilleryUnit3Gold = 27, // "Артиллерия 3 Золотой"
        ArtilleryUnit4Gold = 28, // "Артиллерия 4 Золотой"
        AirUnit1Gold = 29, // "Авиация 1 Золотой"
        AirUnit2Gold = 30, // "Авиация 2 Золотой"
        AirUnit3Gold = 31, // "Авиация 3 Золотой"
        AirUnit4Gold = 32, // "Авиация 4 Золотой"
        CyborgUnit1 = 33, // "Пехота-Киборг 1"
        RobotUnit1 = 34, // "Боевой Робот 1"
        RobotUnit2 = 35, // "Боевой Робот 2"
        RobotUnit3 = 36, // "Боевой Робот 3"
        DefensiveInfantryUnit1 = 37, // "Крепость 1"
        DefensiveInfantryUnit2 = 38, // "Крепость 2"
        DefensiveInfantryUnit3 = 39, // "Крепость 3"
        DefensiveInfantryUnit4 = 40, // "Крепость 4"
        DefensiveInfantryUnit1Gold = 41, // "Крепость 1 Золотой"
        DefensiveInfantryUnit2Gold = 42, // "Крепость 2 Золотой"
        DefensiveInfantryUnit3Gold = 43, // "Крепость 3 Золотой"
        DefensiveInfantryUnit4Gold = 44, // "Крепость 4 Золотой"
        SpecialForcesInfantryUnit1 = 45, // "Пехота специального назначения 1"
        SpecialForcesInfantryUnit2 = 46, // "Пехота специального назначения 2"
        SpecialForcesInfantryUnit3 = 47, // "Пехота специального назначения 3"
        SpecialForcesInfantryUnit4 = 48, // "Пехота специального назначения 4"
        SpecialForcesInfantryUnit1Gold = 49, // "Пехота специального назначения 1 Золотой"
        SpecialForcesInfantryUnit2Gold = 50, // "Пехота специального назначения 2 Золотой"
        SpecialForcesInfantryUnit3Gold = 51, // "Пехота специального назначения 3 Золотой"
        SpecialForcesInfantryUnit4Gold = 52, // "Пехота специального назначения 4 Золотой"
        TowerGuard1 = 53, // "Страж 1"
        TowerGuard2 = 54, // "Страж 2"
        TowerGuard3 = 55, // "Страж 3"
        TowerGuard4 = 56, // "Страж 4"
        TowerGuard5 = 57, // "Страж 5"
        TowerGuard6 = 58, // "Страж 6"
        IncubatorUnit1 = 59, // "Оперативная группа 1"
        IncubatorUnit1Gold = 60, // "Оперативная группа 1 Золотой"
        IncubatorUnit1Mutant = 61, // "Оперативная группа 1 Мутантный"
        IncubatorUnit2 = 62, // "Оперативная группа 2"
        IncubatorUnit2Gold = 63, // "Оперативная группа 2 Золотой"
        /// <summary>
        /// Mutant forms from 64 to 79 follow the same family order, so InfantryUnit1Mutant is 64
        /// and AirUnit4Mutant is 79.
        /// </summary>
        InfantryUnit1Mutant = 64, // "Пехота 1 Мутантная"
        InfantryUnit2Mutant = 65, // "Пехота 2 Мутантная"
        InfantryUnit3Mutant = 66, // "Пехота 3 Мутантная"
        InfantryUnit4Mutant = 67, // "Пехота 4 Мутантная"
        ArmoredUnit1Mutant = 68, // "Бронетехника 1 Мутантная"
        ArmoredUnit2Mutant = 69, // "Бронетехника 2 Мутантная"
        ArmoredUnit3Mutant = 70, // "Бронетехника 3 Мутантная"
        ArmoredUnit4Mutant = 71, // "Бронетехника 4 Мутантная"
        ArtilleryUnit1Mutant = 72, // "Артиллерия 1 Мутантная"
        ArtilleryUnit2Mutant = 73, // "Артиллерия 2 Мутантная"
        ArtilleryUnit3Mutant = 74, // "Артиллерия 3 Мутантная"
        ArtilleryUnit4Mutant = 75, // "Артиллерия 4 Мутантная"
        AirUnit1Mutant = 76, // "Авиация 1 Мутантная"
        AirUnit2Mutant = 77, // "Авиация 2 Мутантная"
        AirUnit3Mutant = 78, // "Авиация 3 Мутантная"
        AirUnit4Mutant = 79, // "Авиация 4 Мутантная"
        DefensiveInfantryUnit1Mutant = 80, // "Крепость 1 Мутантная"
        DefensiveInfantryUnit2Mutant = 81, // "Крепость 2 Мутантная"
        DefensiveInfantryUnit3Mutant = 82, // "Крепость 3 Мутантная"
        DefensiveInfantryUnit4Mutant = 83, // "Крепость 4 Мутантная"
        SpecialForcesInfantryUnit1Mutant = 84, // "Пехота специального назначения 1 Мутантный"
        SpecialForcesInfantryUnit2Mutant = 85, // "Пехота специального назначения 2 Мутантный"
        SpecialForcesInfantryUnit3Mutant = 86, // "Пехота специального назначения 3 Мутантный"
        SpecialForcesInfantryUnit4Mutant = 87, // "Пехота специального назначения 4 Мутантный"
        RobotUnit21 = 88, // "Робо-арбалетчик"
        RobotUnit22 = 89, // "Робо-танк"
        RobotUnit23 = 90, // "Робо-минометчик"
        StrategyUnit1 = 91, // "Патруль"
        StrategyUnit2 = 92, // "Мобильный отряд"
        StrategyUnit3 = 93, // "Боевое крыло"
        StrategyUnit4 = 94, // "Ударный отряд"
        StrategyUnit5 = 95, // "Восстановитель"
        StrategyUnit6 = 96, // "Оружейник"
        StrategyUnit7 = 97, // "Оружейница"
        StrategyUnit8 = 98, // "Киборг"
        /// <summary>
        /// Values 9035 and 9036 are unused, since SectorMissileStrong is 9034 and
        /// RobotUnitGunTurrets6 is 9037.
        /// </summary>
        StrategyUnit9 = 9005,
        IncubatorUnit2Mutant = 99, //"Оперативная группа 2 Мутантная"
        IncubatorUnit3 = 9000,
        IncubatorUnit3Gold = 9001,
        IncubatorUnit3Mutant = 9002,
        IncubatorUnit4 = 9003,
        IncubatorUnit4Gold = 9004,
        RobotExtractorRig = 9006,
        RobotUnitGunTurrets1 = 9007,
        RobotUnitGunTurrets2 = 9008,
        RobotUnitGunTurrets3 = 9009,
        RobotUnitGunTurrets4 = 9010,
        RobotUnitMissileTurrets1 = 9011,
        RobotUnitMissileTurrets2 = 9012,
        RobotUnitMissileTurrets3 = 9013,
        RobotUnitMissileTurrets4 = 9014,
        RepairingRobot = 9015,
        RobotUnitGunTurrets5 = 9016,
        RobotUnitMissileTurrets5 = 9017,
        RedUnit1 = 9018,
        RedUnit2 = 9019,
        RedUnit3 = 9020,
        RedUnit4 = 9021,
        RedUnit5 = 9022,
        RedUnit6 = 9023,
        EarlyIncubatorUnit1 = 9024,
        EarlyIncubatorUnit2 = 9025,
        EarlyIncubatorUnit3 = 9026,
        EarlyIncubatorUnit4 = 9027,
        EarlyIncubatorUnit1Gold = 9028,
        EarlyIncubatorUnit2Gold = 9029,
        EarlyIncubatorUnit3Gold = 9030,
        EarlyIncubatorUnit4Gold = 9031,
        SpecialForcesInfantryUnit5 = 9032,
        SectorMissile = 9033,
        SectorMissileStrong = 9034,
        RobotUnitGunTurrets6 = 9037,
        RobotUnitMissileTurrets6 = 9038,
    }
}
