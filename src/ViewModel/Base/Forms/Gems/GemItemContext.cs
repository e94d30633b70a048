/*
 * Holds the display values for one gem entry: icon, count and a localized level line, filled from
 * Params, with clicks only written to the log.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemItemContext : SimpleContext, ISettableContext<GemItemContext.Params>
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public readonly IntProperty IconIndex = new IntProperty();        
        public readonly IntProperty Count = new IntProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty Enable = new BoolProperty();

        public GemItemContext()
        {
        }

        public void Set(Params value)
        {
            IconIndex.Set(value.GemIconIndex);
            Count.Set(value.GemsCount);
            Level.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", value.GemLevel));
            // Every Set leaves the item disabled, whatever the params hold.
            Enable.Set(false);
        }

        public void OnClick()
        {
            Log.Info("WAS SELECTED GEM !");
        }


        public class Params
        {
            public int GemIconIndex;
            public int GemsCount;
            public int GemLevel;
        }
        
    }
}
