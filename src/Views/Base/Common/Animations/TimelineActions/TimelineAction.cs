/*
 * Base component for timeline actions, whose Awake and DoAction(mark) are empty hooks for
 * subclasses to override.
 */
using UnityEngine;


namespace Assets.Views.Base.Common.Animations.TimelineActions
{
    public class TimelineAction : MonoBehaviour
    {
        protected virtual void Awake()
        {
            
        }

        public virtual void DoAction(string mark)
        {
            
        }
    }
}
