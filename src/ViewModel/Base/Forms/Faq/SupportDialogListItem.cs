/*
 * Binds one ticket post to a message row, and also serves the rating row that
 * SupportDialogFormContext appends. Set fills the sender, time, text, attachment and survey flags,
 * and for survey posts it also sets up the star rating. OnAttachClick loads the first attachment
 * of the post. OnRateSend submits the stars and the trimmed comment for the post's RateTicketId.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Popups;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq
{
	public class SupportDialogListItem : MessageListItem, ISettableContext<TicketPost>
	{
		#region Properties

		public readonly BoolProperty HasAttachments = new BoolProperty();
        public readonly BoolProperty IsSurveyComment = new BoolProperty();
        public readonly StringProperty Comment = new StringProperty();
        public readonly BoolProperty IsRated = new BoolProperty();
        public readonly StarsHolderContext RateContext = new StarsHolderContext();
		#endregion
		TicketPost _post;

        public void Set(TicketPost post)
		{
			// A null post leaves the row unchanged and _post null, so OnAttachClick then does
			// nothing.
			if (post == null)
				return;
			_post = post;
		    IsNpcMessage.Set(post.IsAdministrator);
			MessageTime.Set(Localizer.GetLocalDateTimeString(post.DateTime));
			// MessageOwner is the inverse of IsNpcMessage, so administrator posts show as coming
			// from the other party.
			MessageOwner.Set(!IsNpcMessage);
		    HasAttachments.Set(post.HasAttachments);
            IsSurveyComment.Set(post.IsSurveyComment);
		    // A survey post whose text is exactly "-" shows no text.
		    MessageText.Set(post.IsSurveyComment && post.Contents != null && post.Contents.Equals("-") ? null : post.Contents);
            if (IsSurveyComment)
            {
                RateContext.Set(new StarsHolderContext.State
                {
                    IsCanSelectRating = true,
                    Rating = post.Rating
                });
            }
		    // Id 0 marks a post not yet stored, such as the appended rating row, so that post
		    // counts as unrated.
		    IsRated.Set(post.Id != 0);
		}

		public void OnAttachClick()
		{
			if (_post == null || !_post.HasAttachments)
				return;
			// Only the first attachment is loaded. The callback shows the permissions message.
			var attachment = _post.Attachments[0];
		    AppViewModel.KayakoSupport.LoadAttachment(
                attachment.Id, 
                attachment.TicketPostId, 
                attachment.TicketId,
                () =>
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok);
                });
		}

        public void OnRateSend()
        {
            Comment.Set(Comment.Value != null ? Comment.Value.Trim() : string.Empty);
            // An invalid star selection shows a message, and nothing is sent.
            if (RateContext.IsCorrectRating == false)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-supportDialogForm-invalidRating"), DialogResult.Ok);
                return;
            }
            AppViewModel.KayakoSupport.RateTicket(_post.RateTicketId, RateContext.Rating.Value, Comment);
            // The comment is cleared after RateTicket is called.
            Comment.Set(string.Empty);
        }
	}
}
