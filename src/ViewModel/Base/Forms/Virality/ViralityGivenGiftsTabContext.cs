/*
 * Shows the free gifts the user has received, sorted by value, and lets the player claim the
 * selected ones and gift back the senders. Refresh builds the items and stores the daily gifts
 * quantity. ClaimAndSend refuses when that quantity is zero. When the claim would push resources
 * over their limits, it asks for confirmation first. Execute accepts the selected gifts on the
 * server, and only if that succeeds does it send Facebook gifts back to senders not already gifted
 * today. The recipients Facebook confirms are then reported with a send command.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
	using System.Collections.Generic;
	using System.Linq;

	using Model.Base;
	using Model.Base.Common;
	using Model.Base.Common.Localization;
	using Model.Base.Gameplay;
	using Model.Base.Gameplay.Misc;
	using Model.Base.Gameplay.Stats.Commands;
	using Model.Base.Network.GameServer;
	using Model.Base.Network.Http;

	using ViewModel.Base.Common.Contextes.Core;
	using ViewModel.Base.Common.Localization;
	using ViewModel.Base.Popups;

	public class ViralityGivenGiftsTabContext : ViralityGiftsBase
	{
		public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty GiftsLeft = new StringProperty();
        
		public ViralityGivenGiftsTabContext()
		{
		}

		protected override void OnRefreshed(UserReadContext user)
		{
		    this.Items.Set(GetItems(user));
		    // Any received gift counts as having items.
		    this.HasItems.Set(this.Items.Count > 0);
            // With no gifts, the selection is cleared and the quantity is zeroed, so ClaimAndSend
            // shows the limit-reached message.
            if (!this.HasItems)
		    {
                this.HasSelectedItems.Set(false);
                _availableGifts = 0;
                this.Info.SetLocalizedValue("forms-viralityForm-fbGiftsInfo");
                return;
		    }
            // This is the same quantity ClaimAndSend checks and the info text shows.
            _availableGifts = user.Stats.GetAvailableGiftsQuantity();
            this.Info.Set(!this.HasItems ? 
                    Localizer.Instance.Localize("forms-viralityForm-fbGiftsInfo")
                    :Localizer.Instance.Localize("forms-viralityForm-dailyGiftsAmount", _availableGifts));
            this.CheckSelection();
		}

        /// <summary>
        /// Zero means claiming is blocked. It is set only by OnRefreshed.
        /// </summary>
        private int _availableGifts;

        private IEnumerable<FreeFBGiftItem> GetItems(UserReadContext user)
        {
            // The gifts are copied first, so the sort below does not reorder the user's own stats
            // list.
            var gifts = new List<Model.Base.Gameplay.Misc.FreeGifts.FreeGift>(user.Stats.FreeGifts.Gifts);
            // Sorted in descending order of Money + Titanite + Uranium, with GoldMoney left out. A
            // gift summing 50 comes before one summing 30.
            gifts.Sort((a, b) => (b.Resources.Money + b.Resources.Titanite + b.Resources.Uranium)
                .CompareTo(a.Resources.Money + a.Resources.Titanite + a.Resources.Uranium));
            foreach (var item in gifts)
            {
                // When no friend portrait is found, the item gets an empty portrait URL, null name
                // and small portrait fields, and FacebookSigned false.
                var portrait = user.Portraits.GetFriend(item.FromSocialId);
                var portraitUrl = portrait == null ? @"" : portrait.PortraitUrl;
                var note = portrait != null ? portrait.Note : null;
                yield return
                    new FreeFBGiftItem
                        {
                            SocialId = item.FromSocialId,
                            SocialIdType = item.FromSocialIdType,
                            PortraitUrl = portraitUrl,
                            Name = note == null ? null : note.Name,
                            ShortPortraitUrl = note == null ? null : note.SmallPortraitUrl,
                            ShortPortraitId = note == null ? null : note.SmallPortraitId,
                            FacebookSigned = note == null ? false : note.FacebookSigned,
                            GiftResources = item.Resources
                        }.Set(user, item);
            }
        }

        private void CheckPermissions()
        {
            CheckAndProcess();
        }

        private void CheckAndProcess()
        {
            // When the selected gifts would not fit under the resource limits, the player has to
            // confirm possible losses. Execute runs only on Ok, and No drops the claim.
            if (!CanGetGiftsWithoutLosses())
                AppViewModel.Dialogs.OpenMessageBox(            
                    Localizer.Instance.Localize("forms-viralityForm-possibleResourcesLossMessage"),
                    DialogResult.Ok | DialogResult.No, true, result =>
                        {
                            if (result == DialogResult.Ok)
                            {
                                Execute();
                            }
                        });
            else
                Execute();
        }

        private List<string> GetSelectedSocialIds()
        {
            // These request ids are what AcceptFreeGiftsCmd accepts. Selected items without one
            // are ignored.
            return Items.Where(g=>g.Selected && !string.IsNullOrEmpty(g.SocialRequestId)).Select(g=>g.SocialRequestId).ToList();
        }

        private string[] GetRecieversIds()
        {
            string[] result;
            using (var user = AppModel.ReadUser())
            {
                // Senders whose FromSocialId is already in SentToSocialIdsToday are left out, so
                // each sender is gifted back at most once per day by this path.
                result = (from g in Items
                              where
                                  g.Selected && !string.IsNullOrEmpty(g.FacebookIdStr) &&
                                  !user.Stats.FreeGifts.SentToSocialIdsToday.Contains(g.FromSocialId)
                              select g.FacebookIdStr).ToArray();
            }
            return result;
        }

        /// <summary>
        /// The free space is the limit minus the current raw resources. The gold, money, uranium
        /// and titanite of the selected gifts are subtracted from it, and the rest must be
        /// GreaterOrEquals an empty Resources. For example, with a money limit of 1000 and 900
        /// held, the space is 100. Two selected gifts of 60 and 50 money leave -10, so the method
        /// returns false.
        /// </summary>
        private bool CanGetGiftsWithoutLosses()
        {
            Model.Base.Gameplay.Common.Resources minusRes = new Model.Base.Gameplay.Common.Resources();
            Model.Base.Gameplay.Common.Resources maxRes;
            using (var user = AppModel.ReadUser())
            {
                maxRes = user.Resources.ResourcesLimit.Substract(user.Resources.Raw);
            }
            foreach (var item in Items.Where(i=>i.Selected))
            {
                minusRes.Add(new Model.Base.Gameplay.Common.Resources(item.GiftResources.GoldMoney, 
                    item.GiftResources.Money, item.GiftResources.Uranium, item.GiftResources.Titanite, 0, 0, 0));
            }            
            var fakeResult = maxRes.Substract(minusRes);
            return fakeResult.GreaterOrEquals(new Model.Base.Gameplay.Common.Resources());
        }

		private void Execute()
		{
			// Both id lists are read before the accept command runs, so the gift-back uses the
			// selection as it was when the claim started.
			var socialIdsCross = GetSelectedSocialIds();
			var recieversFaceBookIds = GetRecieversIds(); //Not cross(our) social Ids
			var acceptGiftsCmd = new AcceptFreeGiftsCmd(socialIdsCross);
			// Gifts go back only after the server accepted the claim. If the accept fails, no
			// Facebook request is opened.
			acceptGiftsCmd
				.IfOk(cmd => CallSendFreeGiftsCmd(recieversFaceBookIds))
				.Execute();
		}

		private void CallSendFreeGiftsCmd(string[] ids)
		{
		    // When every selected sender was already gifted today, no Facebook request opens.
		    if (ids == null || ids.Length == 0)
		        return;
			AppModel.Social.Facebook.SendResourcesGift(ids,(success, result, message) =>
			    {
			        if (!success || result == null || result.IsCancelled)
			            return;
			        var recievedSocialId = new List<string>();

			        // Only recipients whose note has a SocialId are reported. Unlike the friends
			        // tab, no notification follows success.
			        foreach (long recep in result.Recipients)
			        {
			            var note = AppModel.Social.Facebook.Notes[recep];
			            if (note != null && !string.IsNullOrEmpty(note.SocialId))
			                recievedSocialId.Add(note.SocialId);
			        }
			        if (recievedSocialId.Count > 0)
			            new SendFreeGiftsCmd(recievedSocialId, false,                        
			                result.RequestId.ToString(System.Globalization.CultureInfo.InvariantCulture)).Execute();
			    });
		}

		public void ClaimAndSend()
		{
            // A zero quantity, which includes the state with no gifts, stops the claim with a
            // message.
            if (_availableGifts <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-viralityForm-dailyGiftsLimitReached"), DialogResult.Ok);
                return;
            }
            CheckPermissions();
		}
	}
}
