/*
 * Turns one entry of the VIP level list into bindable values for a progress range item. Set copies
 * the threshold and the position in the list. It marks the first position as the zero level, then
 * maps the achieved and active flags to ProgressItemType values that are stored as plain ints. The
 * current level gets an Activate or Disactivate status, depending on whether the VIP status is
 * running. Every other level gets Achieved or DidntAchieved.
 */
namespace Assets.ViewModel.Base.Forms.VipStatus
{
    using Assets.Model.Base.Common.Localization;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class VipProgressItemContext : SimpleContext, ISettableContext<VipProgressItemContext.Params>
    {
            public struct Params
            {
                public long RangeValue;
                public bool AchievedLevel;
                public int SerialNamber;
                public bool CurrentLevel;
                public bool Active;
            }

        /// <summary>
        /// The members have no explicit values, so they are 0, 1, 2 and 3 in declaration order.
        /// These ints are what the view receives, so reordering them changes what it shows.
        /// </summary>
        private enum ProgressItemType
        {
            DidntAchieved,
            Achieved,
            Activate,
            Disactivate,
        }

        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty AchievedLevel = new IntProperty();
        public readonly IntProperty SerialNamber = new IntProperty();
        public readonly BoolProperty CurrentLevel = new BoolProperty();
        public readonly BoolProperty ZeroLevel = new BoolProperty();
        public readonly IntProperty Status = new IntProperty();

        public void Set(Params data)
        {
            this.RangeValue.Set(data.RangeValue);
            this.AchievedLevel.Set((int) GetProgressItemTypeAchieved(data.AchievedLevel));
            this.SerialNamber.Set(data.SerialNamber);
            // Depends on the position in the list, not the level number. The first entry of the
            // static table is the zero level.
            this.ZeroLevel.Set(this.SerialNamber.Value == 0);
            this.CurrentLevel.Set(data.CurrentLevel);

            // Example: the current level with an inactive status gets Status 3 (Disactivate) while
            // AchievedLevel stays 1. A passed, non-current level gets Status 1.
            if (data.CurrentLevel)
            {
                this.Status.Set((int) GetProgressItemTypeActive(data.Active));
            }
            else
            {
                this.Status.Set((int) GetProgressItemTypeAchieved(data.AchievedLevel));
            }
        }

        private static ProgressItemType GetProgressItemTypeAchieved(bool achieved)
        {
            return achieved ? ProgressItemType.Achieved : ProgressItemType.DidntAchieved;
        }

        private static ProgressItemType GetProgressItemTypeActive(bool active)
        {
            return active ? ProgressItemType.Activate : ProgressItemType.Disactivate;
        }
    }
}
