/*
 * Holds the display values for one gem, filled from a Params object. The slot context sets it when
 * a gem sits in a slot and clears it when the slot is empty.
 */
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemContext : SimpleContext, ISettableContext<GemContext.Params>
    {
        public readonly LongProperty Id = new LongProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty TypeIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty GemEnabled = new BoolProperty();
        public readonly StringProperty GemsLevel = new StringProperty();
        
        public GemContext()
        {
            
        }

        public void Set(Params values)
        {    
            Id.Set(values.Id);
            TypeId.Set(values.TypeId);
            Level.Set(values.Level);
            // Icon indices start at 0 for level 1, so level 3 gives icon 2.
            IconIndex.Set(values.Level - 1);
            // Type index counts from type id 3001, so type 3003 gives index 2.
            TypeIndex.Set(values.TypeId - 3001);
            GemEnabled.Set(values.Enabled);
            GemsLevel.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", values.Level));
        }

        /// <summary>
        /// Only the icon is reset, to -1; the other properties keep their last values.
        /// </summary>
        public void Clear()
        {
            IconIndex.Set(-1);
        }

        public class Params
        {
            public long Id;
            public int TypeId;
            public int Level;
            public bool Enabled;
        }
    }
}
