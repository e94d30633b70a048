
/*
 * A regular trophy item whose increase-power setup also shows the parameter value as a percentage.
 */
namespace Assets.ViewModel.Base.Controls.TrophyItems {

	public class TrophyStepItemContext
		: TrophyItemRegularContext {

        public TrophyStepItemContext() {
        }

        protected override void SetIncreasePowerItem() {
            base.SetIncreasePowerItem();
            // This is set after the base call, so this text replaces any Value the base call set.
            Value.SetWithFormat("{0}%", Params.DoubleValue);
        }
    }
}
