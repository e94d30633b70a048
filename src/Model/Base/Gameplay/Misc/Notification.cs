/*
 * Holds the data for one UI notification: a type and an object id, plus optional payloads that are
 * set after construction. The generic form sets ObjectId to 0 and instead carries the object
 * itself, wrapped in a UserRef bound to the given user.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;

namespace Assets.Model.Base.Gameplay.Misc
{
    public class Notification
    {
        public Notification(long id, UiNotificationTypeId typeId)
        {
            ObjectId = id;
            TypeId = typeId;
        }

        public long ObjectId { get; private set; }

        public UiNotificationTypeId TypeId { get; private set; }
        
        public Common.Resources Resources { get; set; }
        
        public List<int> SelectedBonuses { get; set; }

        public UserPrize Prize { get; set; }

        public string Message { get; set; }

        public AllianceAchievementTypeId AllianceAchievementTypeId { get; set; }
    }

    public class Notification<T> : Notification  where T: class, IUpdatable<T>
    {
        public Notification(UserReadContext user, T obj, UiNotificationTypeId typeId)
            :base(0,typeId)
        {
            Object = new UserRef<T>(user, obj);
        }

        public UserRef<T> Object { get; private set; }
    }
}
