    /*
     * Holds the user's technologies, both finished and under research, and serializes them under
     * "tl". GetNextEvent scans them for the earliest research finishing at or before a given time.
     * Update merges another instance and queues Technologies.OnChanged for both added and removed
     * entries.
     */
    using Json;
namespace Assets.Model.Base.Gameplay.Technologies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Normalization;


    public class TechnologyCenter : INormalizable, IUpdatable<TechnologyCenter>
    {
        #region Fields

        /// <summary>
        ///     All cur user's technologies (include finished)
        /// </summary>
        [JsonAttribute("tl")]
        public List<SceneObject> ReasearchedTechnologies;

        #endregion

        #region Constructors

        public TechnologyCenter()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// time comes back narrowed to the chosen technology's finish time, and that value goes
        /// into the event. Returns null when nothing is due.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var tech = this.GetNextResearchedTechnology(ref time);
            if (tech != null)
                return new NEventTechnologyFinished(tech, time);
            return null;
        }

        /// <summary>
        /// time is lowered each time a technology matches, so later candidates must finish no later
        /// than the last match. For example, with time 10:00 and finishes at 9:00 then 8:00 in list
        /// order, both match and the result is the 8:00 one. Among equal finish times, the last one
        /// in the list wins.
        /// </summary>
        private SceneObject GetNextResearchedTechnology(ref DateTime time)
        {
            SceneObject result = null;
            foreach (var technology in this.ReasearchedTechnologies.Where(t => t.ConstructionInfo.ConstructionStartTime != null))
            {
                var startTime = technology.ConstructionInfo.ConstructionFinishTime;
                if (startTime == null || (startTime != null && startTime.Value > time))
                    continue;
                result = technology;
                time = startTime.Value;
            }

            return result;
        }

        #endregion

        #region Implementation of IUpdatable<TechnologyCenter>

        public void Update(UserEditContext user, TechnologyCenter other)
        {
            // Entries are matched by TypeId. Additions and removals both go to the same OnChanged
            // queue.
            UpdatableUtils.UpdateAll(user, ref this.ReasearchedTechnologies, other.ReasearchedTechnologies,
                                     (f, o) => f.TypeId == o.TypeId, (u, o) => user.Technologies.OnChanged.Enqueue(o),
                                     (u, o) => user.Technologies.OnChanged.Enqueue(o));
        }

        public int CalcHash()
        {
            // A null list hashes to 0. Otherwise each technology contributes its own CalcHash.
            return this.ReasearchedTechnologies == null
                       ? 0
                       : this.ReasearchedTechnologies.CalcHash(o => o.CalcHash());
        }

        #endregion
    }
}
