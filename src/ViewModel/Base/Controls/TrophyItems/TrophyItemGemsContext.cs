/*
 * An empty subclass, so it behaves exactly like the regular trophy context.
 */
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
    class TrophyItemGemsContext : TrophyItemRegularContext
    {
    }
}
