/*
 * Hosts the two gift tabs and picks the one to open on each refresh: received gifts if the user
 * has any, otherwise gifts for friends. The context re-refreshes whenever the free gifts change,
 * and the incoming tab title carries the gift count. ShowTab follows the context's enabled state.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
	using Model.Base;
	using Model.Base.Common.Localization;
	using Model.Base.Gameplay;

    using ViewModel.Base.Common.Contextes;
    using ViewModel.Base.Common.Contextes.Core;

	public class ViralityGiftsTabContext : RefreshableContext
	{
		/// <summary>
		/// The values are used as indexes into Tabs, so their order has to match the context array
		/// built in the constructor.
		/// </summary>
		public enum Tab
		{
			GivenGifts,
			GiftsForFriends
		}

		public readonly Assets.ViewModel.Base.Common.Contextes.Tabs.TabsContext Tabs;
		public readonly BoolProperty ShowTab = new BoolProperty();

		public readonly StringProperty IncomeTabTitle = new StringProperty();

		public ViralityGiftsTabContext()
		{
            this.Tabs = new Assets.ViewModel.Base.Common.Contextes.Tabs.TabsContext(new IContext[]
            {
                new ViralityGivenGiftsTabContext(),
                new ViralityGiftsForFriendsContext()
            });
		}

		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
		    // A null gift container, a null list or an empty list all count as having no gifts.
		    var hasGifts = user.Stats.FreeGifts != null && user.Stats.FreeGifts.Gifts != null && user.Stats.FreeGifts.Gifts.Count > 0;
			this.Tabs.Index = hasGifts ? (int)Tab.GivenGifts : (int)Tab.GiftsForFriends;
            var giftsCount = Localizer.Instance.Localize("forms-viralityForm-incomeGifts");
		    if (hasGifts)
                giftsCount = string.Format("{1} ({0})", user.Stats.FreeGifts.Gifts.Count, giftsCount);

            IncomeTabTitle.Set(giftsCount);
		}

		protected override void OnEnabled()
		{
            ShowTab.Set(true);
		}

		protected override void OnDisabled()
		{
            ShowTab.Set(false);
		}

		public void OnSendInvites()
		{
			AppModel.Social.Facebook.SendInvites(null, null);
		}
	}
}
