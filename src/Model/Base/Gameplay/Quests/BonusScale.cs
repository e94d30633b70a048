/*
 * Maps long points to lists of quest bonuses, adding typed helpers for adding entries, copying the
 * scale and building a scaled copy. ScaleBonuses works on a copy from CloneBonusScale, which gives
 * each point its own new list, so replacing list entries leaves the source scale's lists
 * untouched.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class BonusScale : Scale<long, List<QuestBonuses>>
    {
        /// <summary>
        /// Hides the base Add and casts its result back to BonusScale, so calls can be chained
        /// without casting.
        /// </summary>
        public new BonusScale Add(long point, List<QuestBonuses> value)
        {
            return (BonusScale)base.Add(point, value);
        }
        
        public BonusScale Clone()
        {
            return Clone<BonusScale>();
        }

        /// <summary>
        /// Builds a new scale entry by entry, giving each point a new list that holds the same
        /// bonus objects.
        /// </summary>
        public BonusScale CloneBonusScale()
        {
            var result = new BonusScale();
            foreach(var value in Items)
            {
                result.Add(value.Key, new List<QuestBonuses>(value.Value));
            }
            return result;
        }

        public BonusScale ScaleBonuses(double scaleCoef)
        {
            var newScale = CloneBonusScale();
            if (newScale.Items == null)
                return null;
            foreach (var list in newScale.Values)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each entry is replaced by the result of Scale. The resources of that result
                    // are then floored in place, so a scaled amount such as 12.7 ends up as
                    // whatever Floor yields for that resource set.
                    list[i] = list[i].Scale(scaleCoef);
                    QuestBonuses questBonuses = list[i];
                    if(questBonuses.Resources != null)
                        questBonuses.Resources.Floor();
                }
            }
            return newScale;
        }
    }
}
