/*
 * Server-defined global events as JSON-mapped data. Each event has an id, a state, a revision and
 * a category, a filter on which users qualify, a date filter and optional static discount data.
 * The types carry no logic of their own.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    #region GlobalEvent

    public class GlobalEvent
    {
        [JsonAttribute("i")]
        public long Id;

        [JsonAttribute("s")]
        public GlobalEventStateId StateId;

        [JsonAttribute("r")]
        public long Revision;

        [JsonAttribute("c")]
        public GlobalEventCategoryId CategoryId;

        [JsonAttribute("u")]
        public EventUserFilter UserFilter;

        [JsonAttribute("d")]
        public EventDateFilter DateFilter;

        [JsonAttribute("n")]
        public GlobalEventStaticDiscountData GlobalEventStaticDiscountData;
    }

    #endregion

    #region EventUserFilter

    /// <summary>
    /// Requirements a user must meet: an admin-only flag, a minimum level, a list of required
    /// objects and a long deposit amount.
    /// </summary>
    public class EventUserFilter
    {
        [JsonAttribute("a")]
        public bool AdminsOnly;

        [JsonAttribute("l")]
        public int RequiredUserLevel;

        [JsonAttribute("o")]
        public List<RequiredObject> RequiredObjects;

        [JsonAttribute("p")]
        public long RequiredDeposits;
    }

    #endregion

    #region EventDateFilter

    /// <summary>
    /// Every date is nullable, so a key missing from the JSON leaves it null rather than a default
    /// date.
    /// </summary>
    public class EventDateFilter
    {
        [JsonAttribute("s")]
        public DateTime? DateFrom;

        [JsonAttribute("f")]
        public DateTime? DateTo;

        [JsonAttribute("c")]
        public DateTime? DateCreated;

        [JsonAttribute("b")]
        public DateTime? DateStarted;

        /// <summary>
        /// Предстоящие события начинают показываться с этой даты.
        /// </summary>
        [JsonAttribute("t")]
        public DateTime? DateShowFrom;

        /// <summary>
        /// A double, so partial hours such as 1.5 can be expressed.
        /// </summary>
        [JsonAttribute("d")]
        public double DurationHours;
    }

    #endregion

    #region GlobalEventStaticDiscountData

    /// <summary>
    /// Discount settings for the listed type ids, plus separate text and picture for the active and
    /// the upcoming phase; its keys are three letters where the rest use one.
    /// </summary>
    public class GlobalEventStaticDiscountData
    {
        [JsonAttribute("t")]
        public List<int> TypeIds;

        [JsonAttribute("v")]
        public double DiscountValue;

        [JsonAttribute("icm")]
        public string IconUrl;

        [JsonAttribute("anm")]
        public LocalizedText ActiveEventText;

        [JsonAttribute("apm")]
        public string ActiveEventPictureUrl;

        [JsonAttribute("unm")]
        public LocalizedText UpcomingEventText;

        [JsonAttribute("upm")]
        public string UpcomingEventPictureUrl;
    }

    #endregion
}
