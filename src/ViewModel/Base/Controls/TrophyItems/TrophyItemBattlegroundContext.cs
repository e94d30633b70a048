/*
 * Battle result trophy item whose only change is background type 1.
 */
namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemBattlegroundContext : TrophyItemBattleResultContext
	{
	    protected override void SetBackgroundTypeId()
	    {
	        BackgroundTypeId.Set(1);
	    }
    }
}
