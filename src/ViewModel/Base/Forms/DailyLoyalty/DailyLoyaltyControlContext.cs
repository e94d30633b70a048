/*
 * Shows the loyalty program's days from static data and marks the current day, doing nothing while
 * the user has no loyalty program.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.DailyLoyalty
{
	public class DailyLoyaltyControlContext : RefreshableContext
	{
	    public readonly ContextList<DailyLoyaltyItemContext> Days = new ContextList<DailyLoyaltyItemContext>();
        public readonly IntProperty CurrentDayIndex = new IntProperty();

        protected override void Refresh(UserReadContext user)
        {
		    // Without a program, Days and CurrentDayIndex keep their previous values.
		    if (user.LoyalityProgram == null)
		    {
				return;
			}

            this.Days.Set(user, Model.Base.Gameplay.Static.StaticData.Current.LoyaltyProgramData.LoyalityProgramDays);
            // CurrentDay counts from 1 and the index from 0, so day 3 gives index 2.
            this.CurrentDayIndex.Set(user.LoyalityProgram.CurrentDay - 1);            
        }        
    }
}
