/*
 * Shows a chat user's note card with buttons to reply, write mail and jump to the user's map
 * sector. Alliance chat moderators also get a button to ban or unban the user in the room. Set
 * loads the note from AppModel.UserNotes, and Refresh retries while the note is not loaded,
 * re-running whenever notes change. Ban state comes from the alliance chat room's banned-member
 * list and is shown with a remaining-time text. Ban and unban commands mark the context dirty when
 * they finish, so the next refresh reads the new state.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.MailDialog;

namespace Assets.ViewModel.Base.Popups
{
public class ChatUserContext : PopupContextRefreshable<ChatUserContext.State>
{
	public readonly UserNoteContext UserNoteContext = new UserNoteContext();
	public readonly BoolProperty IsNoteLoaded = new BoolProperty();
    
    public readonly StringProperty BanButtonText = new StringProperty();
    public readonly BoolProperty ShowBanButton = new BoolProperty();
    public readonly StringProperty BanText = new StringProperty();
    public readonly BoolProperty IsBanned = new BoolProperty();
    public readonly BoolProperty ShowAnswerButton = new BoolProperty();
    public readonly BoolProperty IsCancellable = new BoolProperty(true);

    /// <summary>
    /// Length of a new ban, also shown in the ban button label; one hour unless changed.
    /// </summary>
    public TimeSpan DefaultBanTime = TimeSpan.FromHours(1);

    protected override void Set()
    {
        base.Set();
        // A UserId of zero or less throws before any note lookup.
        if (CurrentState.UserId <= 0)
        {
            throw new ArgumentException("Invalid userId or userSegment");
        }
        SetUserNote(AppModel.UserNotes[CurrentState.UserId]);
        
        // SectorName is written only when the note context exposes that property.
        if (UserNoteContext.SectorName != null)
        {
            UserNoteContext.SectorName.Set(CurrentState.SectorName);
        }
        ShowAnswerButton.Set(CurrentState.ShowAnswerButton);
    }

    protected override void Subscribe(UserReadContext user)
    {
        // Refresh runs again when user notes change, which lets a note that was missing at Set
        // appear later.
        Subscriber.Enable(AppModel.UserNotes.NotesChanged);
        Subscriber.EnableOnNormalized(user);
    }

    protected override void Refresh(UserReadContext user)
    {
        // Retries the note lookup only until a note has been found.
        if(CurrentState.UserId > 0 && !IsNoteLoaded.Value)
        {
            SetUserNote(AppModel.UserNotes[CurrentState.UserId]);
        }
        // The ban button needs an alliance chat room in State, chat-moderator permission for the
        // user's rank, and the alliance chat moderation feature switched on.
        ShowBanButton.Set(CurrentState.AllianceChatRoomId != null && IsEnoughPermissions(user) && AppModel.Settings.Features.AllianceChatModerationEnabled);
        if (ShowBanButton)
        {
            SetBanButtonText(user);
        }
    }

    /// <summary>
    /// On normalized updates only the ban texts are recomputed; note and permission checks are left
    /// to Refresh.
    /// </summary>
    protected override void RefreshOnNormalized(UserReadContext user)
    {
        if (ShowBanButton)
        {
            SetBanButtonText(user);
        }
    }

	public void OnCloseClick()
	{
        CloseAlert();
    }

    public void OnAnswerClick()
    {
        CloseAlert();
        if (CurrentState.OnAnswer != null)
        {
            CurrentState.OnAnswer();
        }
    }

	public void OnWriteMessageClick()
	{
        CloseAlert();
        AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = CurrentState.UserId});
	}

	public void OnGotoSectorClick()
	{
		var note = AppModel.UserNotes[CurrentState.UserId];
		// Does nothing when the note or its map position is missing.
		if (note == null || note.MapPos == null)
		{
			return;
		}
		AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
        {
            // Only a Yes closes this popup and the open form and moves the map to the note.
            if (result != DialogResult.Yes)
            {
                return;
            }
			CloseAlert();
			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap(note);
        });
	}
    
    public void OnBanClick()
    {
        if (CurrentState.AllianceChatRoomId == null)
        {
            return;
        }
        // IsBanned holds the result of the last SetBanButtonText, so the button toggles: unban if
        // banned, otherwise ban for DefaultBanTime.
        if (IsBanned)
        {
            var cmd = new AllianceChatUnbanUserCmd(CurrentState.UserId, CurrentState.AllianceChatRoomId.Value);
            // MarkAsDirty in IfFinished refreshes the ban state whether the command succeeded or
            // failed.
            cmd.IfFinished(cmd1 => MarkAsDirty());
            cmd.Execute();
        }
        else
        {
            var cmd = new AllianceChatBanUserCmd(CurrentState.UserId, CurrentState.AllianceChatRoomId.Value, DefaultBanTime);
            cmd.IfFinished(cmd1 => MarkAsDirty());
            cmd.Execute();
        }
    }

    private void CloseAlert()
    {
        Close(false);
    }

    private void SetBanButtonText(UserReadContext user)
    {
        // Without room data only the default texts are set and IsBanned keeps its previous value.
        if (user.Alliance.Chat.Rooms == null)
        {
            SetDefaultBanInfo();
            return;
        }
        AllianceChatRoomData roomData;
        user.Alliance.Chat.Rooms.TryGetValue((int)CurrentState.AllianceChatRoomId.Value, out roomData);
        AllianceChatBannedMember bannedMember = null;
        var oldIsBanned = IsBanned.Value;
        // Banned means the room lists the user and the ban end is still after server time; an
        // expired entry counts as not banned.
        IsBanned.Set(roomData != null && roomData.BannedMembers != null && roomData.BannedMembers.TryGetValue(CurrentState.UserId, out bannedMember) && bannedMember.BannedUntil > AppModel.ServerTime.UtcNow);
        if (IsBanned)
        {
            // bannedMember is non-null here, because IsBanned can only be true after TryGetValue
            // found the entry.
            var time = bannedMember.BannedUntil - AppModel.ServerTime.UtcNow;
            var timeString = FormatHelper.GetDateTimeString(time, DateFormatModes.Full);
            // Spaces become non-breaking spaces so the time text is not split across lines.
            timeString = timeString.Replace(" ", "\u00A0");
            BanButtonText.SetLocalizedValue("popup-chatUser-unban");
            BanText.Set(Localizer.Instance.Localize("popup-chatUser-unbanTimer") + " " + timeString);
        }
        else
        {
            SetDefaultBanInfo();
        }
        // A change of ban state calls MarkAsDirtyAndResubscribe so the popup refreshes and
        // subscribes again under the new state.
        if(oldIsBanned != IsBanned.Value)
        {
            MarkAsDirtyAndResubscribe();
        }
    }
    
    private void SetDefaultBanInfo()
    {
        // The default label names the ban length taken from DefaultBanTime.
        BanButtonText.SetLocalizedValue("popup-chatUser-ban", FormatHelper.GetDateTimeString(DefaultBanTime, DateFormatModes.Full));
        BanText.Set(string.Empty);
    }

    /// <summary>
    /// Requires the user to be in an alliance with a rank whose permissions include ChatModerator.
    /// </summary>
    private bool IsEnoughPermissions(UserReadContext user)
    {
        return user.Alliance.UserInAlliance && user.Alliance.UserRankId != null &&
            user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value, AlliancePermissionType.ChatModerator);
    }

	private void SetUserNote(UserNote note)
	{
		// IsNoteLoaded follows whether the note exists; Refresh keeps retrying the lookup while it
		// is false.
		IsNoteLoaded.Set(note != null);
		if (note == null)
		{
			return;
		}
		UserNoteContext.Set(note.Id);
	}

	public class State
	{
		public long UserId;
        public string SectorName;
        public bool ShowAnswerButton;
        public Action OnAnswer;
        public AllianceChatRoomId? AllianceChatRoomId;
	}
}
}
