/*
 * Shows the conversation of one support ticket and lets the user reply, attach an image and rate a
 * closed ticket. While the form is enabled, it subscribes to KayakoSupport post, rating and ticket
 * updates, which rebuild the list through DummyRefresh, and to attachment updates. OnDisabled
 * removes these subscriptions and clears the list. A state change first rebuilds from cached posts
 * and then asks KayakoSupport to load posts. When the ticket is closed and needs a rating, a
 * rating row is appended after the posts.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class SupportDialogFormContext : FormContext<Ticket>
	{
		#region Properties

		public readonly StringProperty Message = new StringProperty();
        public readonly StringProperty RateMessage = new StringProperty();
		public readonly BoolProperty ShowAttach = new BoolProperty();
        public readonly BoolProperty ShowRate = new BoolProperty();
        /// <summary>
        /// True while the ticket is open. It is recomputed whenever Items changes.
        /// </summary>
        public BoolProperty IsCanWrtiteNewMessage = new BoolProperty();
        public readonly ContextList<SupportDialogListItem> Items = new ContextList<SupportDialogListItem>();
        #endregion

		protected override void OnEnabled()
		{
			TitleText.SetLocalizedValue("forms-supportDialogForm-title");
			Message.Set(string.Empty);
			RateMessage.Set(string.Empty);
			ShowAttach.Set(false);
            ShowRate.Set(false);
		    AppViewModel.KayakoSupport.OnPostsUpdated.Subscribe(DummyRefresh);
		    AppViewModel.KayakoSupport.OnRateStatusUpdated.Subscribe(DummyRefresh);
            AppViewModel.KayakoSupport.OnTicketUpdated.Subscribe(DummyRefresh);
		    AppViewModel.KayakoSupport.OnAttachmentUpdated.Subscribe(AttachmentRefresh);
            // This call reads CurrentState.IsClosed, so the state must be set before the form is
            // enabled.
            UpdateItemsState();
            Items.OnItemsChanged += UpdateItemsState;
		}

		protected override void OnDisabled()
		{
		    AppViewModel.KayakoSupport.OnPostsUpdated.Unsubscribe(DummyRefresh);
            AppViewModel.KayakoSupport.OnRateStatusUpdated.Unsubscribe(DummyRefresh);
            AppViewModel.KayakoSupport.OnTicketUpdated.Unsubscribe(DummyRefresh);
		    AppViewModel.KayakoSupport.OnAttachmentUpdated.Unsubscribe(AttachmentRefresh);
            Items.OnItemsChanged -= UpdateItemsState;
            Items.Clear();
		}

        protected override void OnStateChanged()
        {
            if (CurrentState != null)
            {
                // Shows the posts already cached before requesting a load. The posts update event
                // then refreshes the list again.
                DummyRefresh(CurrentState.Id);
                AppViewModel.KayakoSupport.TryLoadPosts(CurrentState);
            }
        }

        private void DummyRefresh(int id)
		{
            // Update events carry a ticket id, and events for other tickets are ignored.
            if (CurrentState == null || CurrentState.Id != id)
                return;
			var items = AppViewModel.KayakoSupport.GetPostsByTicketId(CurrentState.Id);
			// Null means the posts are not available yet, so the current list is kept.
			if (items == null)
				return;
            Items.Clear();
            // ShowRate must be set before GetItems is enumerated, because the iterator reads it to
            // decide whether to append the rating row.
            ShowRate.Set(CurrentState.IsClosed && CurrentState.NeedRate);
            Items.Set(GetItems(items));
		}

		void AttachmentRefresh()
		{
			ShowAttach.Set(AppViewModel.KayakoSupport.HasAttachemt);
		}

        IEnumerable<TicketPost> GetItems(IEnumerable<TicketPost> messages)
		{
            if (messages != null)
            {
                foreach (var post in messages)
                {
                    yield return post;
                }
            }
            if (ShowRate)
            {
                // Synthetic survey entry with a default rating of 5. Its Id is left unset, so
                // SupportDialogListItem treats it as not yet rated.
                yield return new TicketPost
                    {
                        IsSurveyComment = true,
                        Rating = 5,
                        RateTicketId = CurrentState.Id
                    };
            }
        }

		public void OnSend()
		{
			// Trimming first means whitespace-only input counts as empty.
			Message.Set(Message.Value.Trim());
            // An attachment cannot go out with an empty message, so the user is told instead of
            // the post being sent.
            if (AppViewModel.KayakoSupport.HasAttachemt && string.IsNullOrEmpty(Message))
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-supportDialogForm-emptyMessageWithAttachment"),
					DialogResult.Ok);
				return;
			}
			if (string.IsNullOrEmpty(Message))
				return;
			AppViewModel.KayakoSupport.AddPost(CurrentState.Id, Message);
			// The input is cleared once the post has been handed to AddPost.
			Message.Set(string.Empty);
		}

		public void OnChooseImage()
		{
			// The callback shows the permissions message.
			AppViewModel.KayakoSupport.ChooseAttachment(() =>
			{
			    AppViewModel.Dialogs.OpenMessageBox(
			        Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok);					
			});
		}

		public void OnAttachClick()
		{
			// Clicking the shown attachment removes it from the pending post.
			AppViewModel.KayakoSupport.ClearAttachment();
		}

        public void UpdateItemsState()
        {
            IsCanWrtiteNewMessage.Set(!CurrentState.IsClosed);
        }
	}
}
