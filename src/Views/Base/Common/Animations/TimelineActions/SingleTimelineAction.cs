/*
 * Base for actions that run one subclass-defined Action only when the timeline mark exactly equals
 * ActionMark; other marks are ignored.
 */
namespace Assets.Views.Base.Common.Animations.TimelineActions
{
    public abstract class SingleTimelineAction : TimelineAction
    {
        public string ActionMark;

        public override void DoAction(string mark)
        {
            if (this.ActionMark == mark)
            {
                Action();
            }
        }
        
        protected abstract void Action();
    }
}
