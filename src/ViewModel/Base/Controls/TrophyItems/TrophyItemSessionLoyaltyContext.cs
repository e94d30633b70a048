
/*
 * A trophy item that behaves like the regular one except that it uses background type 2.
 */
namespace Assets.ViewModel.Base.Controls.TrophyItems {

    public class TrophyItemSessionLoyaltyContext
        : TrophyItemRegularContext {

        public TrophyItemSessionLoyaltyContext() {
        }

        protected override void SetBackgroundTypeId() {
            BackgroundTypeId.Set(2);
        }
    }

}
