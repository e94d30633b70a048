/*
 * A writable view over the user's map fields in UserGameData. It uses new properties with setters
 * over the read-only getters.
 */
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapWrapper : MapWrapperReadOnly
	{
        new public MapPos ChangingToMapPos
        {
            get
            {
                return base.ChangingToMapPos;
            }
            set
            {
                // Writes the value first, then enqueues OnChangingToMapPos, so the event is queued
                // after the new value is in place. StateId changes raise no event.
                GameData.ChangingToMapPos = value;
                OnChangingToMapPos.Enqueue();
            }
        }

        new public MapStateId StateId
        {
            get
            {
                return GameData.MapStateId;
            }
            set
            {
                GameData.MapStateId = value;
            }
        }

        public MapWrapper(User user) : base(user)
		{
		}
	}
}
