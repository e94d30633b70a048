/*
 * A list item for one global news message. Set stores the message and marks the context dirty.
 * Refresh then copies the header, the first line of the text, the preview image and the unread
 * state into the properties. A click opens the news form at the message's index among the user's
 * global messages.
 */
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Forms.News;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;


namespace Assets.ViewModel.Base.Forms.Settings
{
	public class NewsItemContext : RefreshableContext, ISettableContext<GlobalMessage>
	{
		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StringProperty ImageUrl = new StringProperty();
		public readonly BoolProperty IsNew = new BoolProperty();

		private GlobalMessage _message;

		/// <summary>
		/// Needs Set to have supplied a message first.
		/// </summary>
		public int MessageId
		{
			get { return _message.Id; }
		}

		public void Set(GlobalMessage message)
		{
			// The same reference is ignored so no needless refresh is queued.
			if (_message == message)
			{
				return;
			}
			_message = message;
			MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_message == null)
			{
				return;
			}

			Title.Set(_message.Header ?? string.Empty);
			Description.Set(ProcessNewsDescription(_message.Text ?? string.Empty));

			ImageUrl.Set(_message.PathToPreviewImage ?? string.Empty);

			IsNew.Set(!user.Messages.IsRead(_message));
		}

		public void OnClick()
		{
			if (_message == null)
			{
				return;
			}

			using (var user = AppModel.ReadUser())
			{
				var state = new NewsContext.State
					{
						Message = _message,
						Index = user.Messages.GlobalMessages.IndexOf(_message)
					};

				AppViewModel.Forms.Open(FormType.NewsForm, state);
			}
		}

		protected string ProcessNewsDescription(string str)
		{
			// Keeps only the text before the first line break: "Patch\nDetails" gives "Patch".
			// With no break, or a break at index 0, the whole string is kept.
			int lbIndex = str.IndexOf('\n');
			return lbIndex <= 0 ? str : str.Substring(0, lbIndex);
		}
	}
}
