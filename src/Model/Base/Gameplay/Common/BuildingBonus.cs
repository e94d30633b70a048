/*
 * Turns a building type's data for one level into display rows, each a localized caption plus
 * either a formatted value string or a Resources amount. GetBonus runs a fixed sequence of checks
 * over the level's BuildingLevelInfo and returns the row for the first check that applies.
 * GetMultipleBonus runs the same checks in the same order and collects every row that applies.
 * Both read only the type, the level, StaticData and the current localization, and keep nothing
 * between calls. They differ in how troop acceleration and troop queue limits combine.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Common
{
    /// <summary>
    /// One display row for a building bonus: Name is the localized caption, and the value side is
    /// either Value, with optional PostValue text after it, or Resources, depending on which check
    /// built the row.
    /// </summary>
    public class BuildingBonus
    {
        /// <summary>
        /// Localized caption; null on the empty instance returned when no check matches or the
        /// level is out of range.
        /// </summary>
        public string Name;

        /// <summary>
        /// Formatted value such as "+20%"; left null for rows that carry their amount in Resources
        /// instead.
        /// </summary>
        public string Value;

        /// <summary>
        /// Text shown after the value: the computed caravan speed in parentheses, or "%" for the
        /// mining bonus row that is expressed through Resources.
        /// </summary>
        public string PostValue;

        /// <summary>
        /// Starts as a new Resources so rows that set only Value still have one; the produce,
        /// storage, bunker, mining and depository rows assign their own.
        /// </summary>
        public Resources Resources = new Resources();

        public BuildingBonus()
        {
        }

        /// <summary>
        /// Returns the single highest-priority row for the given level. The order of the checks
        /// below is the priority, so moving one changes what is shown for levels whose data sets
        /// several fields. When nothing matches it returns an empty instance rather than null.
        /// </summary>
        public static BuildingBonus GetBonus(SceneObjectType type, int level)
        {
            BuildingTypeInfo info = type.BuildingInfo;
            // Levels count from 1. A type without BuildingInfo, level 0, or a level above
            // LevelInfos.Length all yield an empty bonus before GetLevelInfo is called.
            if (info == null || info.LevelInfos.Length < level || level == 0)
                return new BuildingBonus();
            // Every later check reads this one level record; its Resources, StorageLimit and
            // MiningAcceleration are pulled into locals because several branches test them.
            BuildingLevelInfo levelInfo = info.GetLevelInfo<BuildingLevelInfo>(level);
            var resources = levelInfo.Resources;
            var storageLimit = levelInfo.StorageLimit;
            var miningAcceleration = levelInfo.MiningAcceleration;

            // Assigned only in the caravan speed branch.
            string add;
            // The financial corporation (the consumption-bonus building, see UserProfileContext)
            // always shows this entry, even when its percent is zero. The epsilon test treats tiny
            // float noise as no bonus.
            if (Math.Abs(levelInfo.ConsumptionBonusPercent) > Double.Epsilon || type.Id == BuildingTypeId.BuildingIdFinancialCorporation)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-reducebuildingConsumptionSpeed"),
                    Value = string.Format("{0}{1}%", "- ", UnityEngine.Mathf.RoundToInt((float)levelInfo.ConsumptionBonusPercent))
                };
            // BuildingCenter always gets this row, even when BuildingAcceleration is null. The
            // sign depends on the language, so 15 shows as "-15%" in English and as "+15%"
            // otherwise.
            if (levelInfo.BuildingAcceleration.HasValue || type.Id == BuildingTypeId.BuildingCenter)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-buildingSpeed"),
                    Value = string.Format("{0}{1}%", Localizer.IsEnglish ? "-" : "+", levelInfo.BuildingAcceleration)
                };
            // Production is shown only when at least one of Money, Uranium or Titanite is positive
            // and the whole amount is not equal to Resources.GetMaxValue(). Other resource slots
            // on their own do not qualify.
            if (resources != null && !resources.Equals(Resources.GetMaxValue()))
            {
                if (resources.Money > 0 || resources.Uranium > 0 || resources.Titanite > 0)
                {
                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-produces"),
                        Resources = resources
                    };
                }
            }
            // Shows the count followed by a space and the localized items word.
            if (levelInfo.CaravanQuantity.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravans"),
                    Value = string.Format("{0} {1}", levelInfo.CaravanQuantity, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-items"))
                };
            if (levelInfo.CaravanCapacityPercent.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanCapacity"),
                    Value = string.Format("+{0}%", levelInfo.CaravanCapacityPercent)
                };
            if (levelInfo.CaravanSpeed.HasValue)
            { 
                // The extra text is the base StaticData.Current.CaravanSpeed raised by the
                // percentage and multiplied by 60. With a base of 0.5 and a bonus of 20 this is
                // 0.5 × 1.2 × 60 = 36, shown as "(36 " plus the localized unit and ")".
                add = string.Format("({0} {1})", (StaticData.Current.CaravanSpeed * (((100 + levelInfo.CaravanSpeed))/100d))*60,
Localizer.Instance.Localize("forms-formUnitDescription_kmh"));

                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanSpeed"),
                    Value = string.Format("+{0}%", levelInfo.CaravanSpeed),
                    PostValue = add
                };
                
                            }

            if (levelInfo.DefenceBonusPoints.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defence"),
                    Value = string.Format("+{0}", levelInfo.DefenceBonusPoints)
                };
            // Unlike the other percent rows, this one has no leading "+", so 30 shows as "30%".
            if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"),
                    Value = string.Format("{0}%", levelInfo.FreeLossesResurrectionPercentAttack.Value)
                };
            if (levelInfo.DefenceIntelligencePoints.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceFromIntelligence"),
                    Value = string.Format("+{0}", levelInfo.DefenceIntelligencePoints)
                };
            if (levelInfo.NumberOfAllies.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-alliesMax"),
                    Value = string.Format("+{0}", levelInfo.NumberOfAllies)
                };
            // The industrial radar always gets a radius row. If MineRadarRadius is null,
            // string.Format leaves the number blank before the km label.
            if (levelInfo.MineRadarRadius.HasValue || type.Id == BuildingTypeId.BuildingIdIndustrialRadar)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-searchRedius"),
                    Value = string.Format("{0} {1}", levelInfo.MineRadarRadius, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-km"))
                };
            // Below its top level, a mine shows 20% for each level above the first, so level 3
            // gives "+40%". At the last level (level equal to LevelInfos.Length) the row instead
            // announces one extra mine.
            if (type.Id == BuildingTypeId.ResourceMines)
            {
                if (type.BuildingInfo.LevelInfos.Length != level)
                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax1"),
                        Value = string.Format("+{0}%", (level - 1) * 20)
                    };
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax2"),
                    Value = string.Format("+1 {0}", Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mine"))
                };
            }
            // The bunker's row carries levelInfo.ProtectedResources as its Resources amount.
            if (type.Id == BuildingTypeId.BuildingIdBunker)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("forms_Bunker_resources_capacity"),
                    Resources = levelInfo.ProtectedResources
                };
            if (levelInfo.ResearchAcceleration.HasValue)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-researchSpeed"),
                    Value = string.Format("+{0}%", levelInfo.ResearchAcceleration)
                };
            // Storage capacity is skipped when it is null, equal to Resources.GetMaxValue(), or
            // empty by IsEmpty().
            if (storageLimit != null && !storageLimit.Equals(Resources.GetMaxValue()) && !storageLimit.IsEmpty())
                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-containingCapacity"),
                        Resources = storageLimit
                    };
            if (miningAcceleration != null && !miningAcceleration.Equals(Resources.GetMaxValue()))
            {
                if (miningAcceleration.Money > 0 || miningAcceleration.Uranium > 0 || miningAcceleration.Titanite > 0)
                {
                    // Only Money, Uranium and Titanite are carried over, each multiplied by 100
                    // and paired with a "%" PostValue; every other slot of the new Resources is
                    // zero.
                    var resource = new Resources(0, miningAcceleration.Money * 100, miningAcceleration.Uranium * 100, miningAcceleration.Titanite * 100, 0, 0, 0);

                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                        PostValue = "%",
                        Resources = resource
                    };
                }
            }
            // The depository row reuses the level's Resources under the generic bonus caption. It
            // is reached only when the produce check above did not already return.
            if (type.Id == BuildingTypeId.AllianceDepository)
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                    Resources = resources
                };

            // A non-empty TroopsQueueHoursLimit takes precedence here: troop acceleration is
            // reported only when no queue limit exists.
            var infoWithQueueTimeLimit = levelInfo.TroopsQueueHoursLimit != null && levelInfo.TroopsQueueHoursLimit.Count != 0;

            if (levelInfo.TroopsAcceleration != null && levelInfo.TroopsAcceleration.Count > 0 && !infoWithQueueTimeLimit)
            {
                var troopsAcceleration = levelInfo.TroopsAcceleration.First();
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsAcceleration"),
                    Value = string.Format("{0}%", troopsAcceleration.Value)
                };
            }

            if (infoWithQueueTimeLimit)
            {
                var troopsQueueHoursLimit = levelInfo.TroopsQueueHoursLimit.First();
                // The first queue-limit entry is read as hours, so 2 becomes a two-hour TimeSpan,
                // which FormatHelper then renders in short mode.
                var span = TimeSpan.FromHours(troopsQueueHoursLimit.Value);
                var formatted = FormatHelper.GetDateTimeString(span, DateFormatModes.Short, false, true, false, false);
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsQueue"),
                    Value = formatted
                };
            }

            // Empty instance for levels whose data matched none of the checks.
            return new BuildingBonus();
        }

        /// <summary>
        /// Uses the same checks, captions and formats as GetBonus, but appends every matching row
        /// in that order, so one level can give several rows. Returns an empty list, never null,
        /// when the type has no BuildingInfo or the level is 0 or past the last one.
        /// </summary>
        public static List<BuildingBonus> GetMultipleBonus(SceneObjectType type, int level)
        {
            var result = new List<BuildingBonus>();
            BuildingTypeInfo info = type.BuildingInfo;
            if (info == null || info.LevelInfos.Length < level || level == 0)
                return result;
            BuildingLevelInfo levelInfo = info.GetLevelInfo<BuildingLevelInfo>(level);
            Resources resources = levelInfo.Resources;
            Resources storageLimit = levelInfo.StorageLimit;
            Resources miningAcceleration = levelInfo.MiningAcceleration;

            string add;
            if (Math.Abs(levelInfo.ConsumptionBonusPercent) > Double.Epsilon || type.Id == BuildingTypeId.BuildingIdFinancialCorporation)
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize(
                            "model-data-scenes-types-info-buildingTypeInfo-reducebuildingConsumptionSpeed"),
                    Value =
                        string.Format("{0}{1}%", "- ",
                            UnityEngine.Mathf.RoundToInt((float) levelInfo.ConsumptionBonusPercent))
                });
            // As in GetBonus, the building center always gets a speed row; here the checks after
            // it still run.
            if (levelInfo.BuildingAcceleration.HasValue || type.Id == BuildingTypeId.BuildingCenter)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-buildingSpeed"),
                    Value =
                        string.Format("{0}{1}%", Localizer.IsEnglish ? "-" : "+", levelInfo.BuildingAcceleration)
                });
            if (resources != null && !resources.Equals(Resources.GetMaxValue()))
            {
                if (resources.Money > 0 || resources.Uranium > 0 || resources.Titanite > 0)
                {
                    result.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-produces"),
                        Resources = resources
                    });
                }
            }
            if (levelInfo.CaravanQuantity.HasValue)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravans"),
                    Value =
                        string.Format("{0} {1}", levelInfo.CaravanQuantity,
                            Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-items"))
                });
            if (levelInfo.CaravanCapacityPercent.HasValue)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanCapacity"),
                    Value = string.Format("+{0}%", levelInfo.CaravanCapacityPercent)
                });
            if (levelInfo.CaravanSpeed.HasValue)
            {
                // Same speed formula as in GetBonus: base speed × (100 + bonus) / 100 × 60.
                add = string.Format("({0} {1})",
                    (StaticData.Current.CaravanSpeed*(((100 + levelInfo.CaravanSpeed))/100d))*60,
                    Localizer.Instance.Localize("forms-formUnitDescription_kmh"));

                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanSpeed"),
                    Value = string.Format("+{0}%", levelInfo.CaravanSpeed),
                    PostValue = add
                });
            }

            if (levelInfo.DefenceBonusPoints.HasValue)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defence"),
                    Value = string.Format("+{0}", levelInfo.DefenceBonusPoints)
                });
            if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue)
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize(
                            "model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"),
                    Value = string.Format("{0}%", levelInfo.FreeLossesResurrectionPercentAttack.Value)
                });
            if (levelInfo.DefenceIntelligencePoints.HasValue)
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize(
                            "model-data-scenes-types-info-buildingTypeInfo-defenceFromIntelligence"),
                    Value = string.Format("+{0}", levelInfo.DefenceIntelligencePoints)
                });
            if (levelInfo.NumberOfAllies.HasValue)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-alliesMax"),
                    Value = string.Format("+{0}", levelInfo.NumberOfAllies)
                });
            if (levelInfo.MineRadarRadius.HasValue || type.Id == BuildingTypeId.BuildingIdIndustrialRadar)
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-searchRedius"),
                    Value = string.Format("{0} {1}", levelInfo.MineRadarRadius,
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-km"))
                });
            // The two mine rows use if/else, so exactly one of them is added and the later checks
            // still run.
            if (type.Id == BuildingTypeId.ResourceMines)
            {
                if (type.BuildingInfo.LevelInfos.Length != level)
                {
                    result.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax1"),
                        Value = string.Format("+{0}%", (level - 1)*20)
                    });
                }
                else
                {
                    result.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax2"),
                        Value =
                            string.Format("+1 {0}",
                                Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mine"))
                    });
                }
            }
            if (type.Id == BuildingTypeId.BuildingIdBunker)
            {
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("forms_Bunker_resources_capacity"),
                    Resources = levelInfo.ProtectedResources
                });
            }
            if (levelInfo.ResearchAcceleration.HasValue)
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-researchSpeed"),
                    Value = string.Format("+{0}%", levelInfo.ResearchAcceleration)
                });
            if (storageLimit != null && !storageLimit.Equals(Resources.GetMaxValue()) && !storageLimit.IsEmpty())
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize(
                            "model-data-scenes-types-info-buildingTypeInfo-containingCapacity"),
                    Resources = storageLimit
                });
            if (miningAcceleration != null && !miningAcceleration.Equals(Resources.GetMaxValue()))
            {
                if (miningAcceleration.Money > 0 || miningAcceleration.Uranium > 0 ||
                    miningAcceleration.Titanite > 0)
                {
                    var resource = new Resources(0, miningAcceleration.Money*100, miningAcceleration.Uranium*100,
                        miningAcceleration.Titanite*100, 0, 0, 0);

                    result.Add(new BuildingBonus
                    {
                        Name =
                            Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                        PostValue = "%",
                        Resources = resource
                    });
                }
            }
            // The depository row is added even when the produce row above already listed the same
            // Resources.
            if (type.Id == BuildingTypeId.AllianceDepository)
                result.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                    Resources = resources
                });
            if (levelInfo.TroopsAcceleration != null && levelInfo.TroopsAcceleration.Count > 0)
            {
                var troopsAcceleration = levelInfo.TroopsAcceleration.First();
                // Acceleration is added only when the first entry's Value is non-zero. Unlike
                // GetBonus, it does not depend on the queue limit, so both troop rows can appear
                // together.
                if (troopsAcceleration.Value != 0)
                {
                    result.Add(new BuildingBonus
                    {
                        Name =
                            Localizer.Instance.Localize(
                                "model-data-scenes-types-info-buildingTypeInfo-troopsAcceleration"),
                        Value = string.Format("{0}%", troopsAcceleration.Value)
                    });
                }
            }
            // Added whenever a queue limit exists, after the acceleration row if that one was
            // added.
            if (levelInfo.TroopsQueueHoursLimit != null && levelInfo.TroopsQueueHoursLimit.Count != 0)
            {
                var troopsQueueHoursLimit = levelInfo.TroopsQueueHoursLimit.First();
                var span = TimeSpan.FromHours(troopsQueueHoursLimit.Value);
                var formatted = FormatHelper.GetDateTimeString(span, DateFormatModes.Short, false, true, false,
                    false);
                result.Add(new BuildingBonus
                {
                    Name =
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsQueue"),
                    Value = formatted
                });
            }

            // Rows appear in check order, the same order GetBonus uses as its priority.
            return result;
        }
    }
}
