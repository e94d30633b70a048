/*
 * Presents one user's note as bindable view properties: sector, map position, alliance, relation
 * status, experience progress and avatar. Set(long) and Set(UserNote) pick a user whose data comes
 * from the live AppModel.UserNotes store and call MarkAsDirtyAndResubscribe, so the work happens
 * in Subscribe and Refresh. SetStatic instead pins a supplied note and cluster and fills the
 * properties at once, with no user context. UpdateProperties prefers StaticNote over the store.
 * For a pinned note the alliance is fetched from the server with AllianceGetNotesCmd, and a flag
 * allows only one such request at a time.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class UserNoteContext : RefreshableContext, ISettableContext<UserNote>, ISettableContext<long>
	{
		public readonly StringProperty SectorName = new StringProperty();
		public readonly StringProperty MapPosX = new StringProperty();
		public readonly StringProperty MapPosY = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ExtendedAllianceName = new StringProperty();
		public readonly StringProperty Status = new StringProperty();
		public readonly StringProperty AvatarAbr = new StringProperty();
		public readonly LongProperty CurrentExperience = new LongProperty();
		public readonly LongProperty ExperienceForNextLevel = new LongProperty();
		public readonly BoolProperty IsCurrentUser = new BoolProperty();
		public readonly BoolProperty IsFavoriteUser = new BoolProperty();
		public readonly IntProperty FavUserTypeId = new IntProperty();
		public readonly IntProperty UserMapStateId = new IntProperty();
		public readonly IntProperty UserStatusIndex = new IntProperty();
		public readonly IntProperty Level = new IntProperty();
        public readonly AvatarContext AvatarContext = new AvatarContext();

		/// <summary>
		/// -1 means no user. Set(null) resets to it, OnAvatarClick ignores negative ids, and
		/// Subscribe adds no events for ids of 0 or less unless the id is the logged-in user's.
		/// </summary>
		private long _userId = -1;
		/// <summary>
		/// Stays null until SetStatic or the first Refresh fills it. When set, the alliance request
		/// is sent to this cluster.
		/// </summary>
		private int? _clusterId;

		/// <summary>
		/// True from the start of an alliance request until it finishes with any outcome, which
		/// blocks a second request in the meantime.
		/// </summary>
		private bool _allianceNotesCmdStarted;
		/// <summary>
		/// Once a request succeeds, later requests refresh the alliance cache only while the app is
		/// active and this context's cluster is the current one.
		/// </summary>
		private bool _allianceNotesGot;

		public UserNoteContext() { }

		public long UserId
		{
			get { return _userId; }
		}

		public UserNote StaticNote { get; private set; }
		public UserNote OldNote { get; private set; }
		public int? ActiveVIPLevel { get; private set; }

		/// <summary>
		/// Skips the store lookup when the id is already selected. If the lookup yields null,
		/// Set(UserNote) resets the id to -1.
		/// </summary>
		public void Set(long userId)
		{
			if (_userId == userId)
				return;
			var note = AppModel.UserNotes[userId];
			Set(note);
		}

		/// <summary>
		/// A note whose Id equals the current id returns early, so a newer instance of the same
		/// user does not replace OldNote or trigger a refresh.
		/// </summary>
		public void Set(UserNote note)
		{
			if (note == null)
				_userId = -1;
			else if (_userId != note.Id)
				_userId = note.Id;
			else
				return;

			OldNote = note;
			MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// The cluster id is stored even when the note has the current id and the method returns
		/// early. UpdateProperties(null) leaves IsCurrentUser false and both experience values at
		/// 0.
		/// </summary>
		public void SetStatic(UserNote note, int clusterId)
		{
			_clusterId = clusterId;

			if (note == null)
				_userId = -1;
			else if (_userId != note.Id)
				_userId = note.Id;
			else
				return;

			StaticNote = note;
			UpdateProperties(null);
		}

		/// <summary>
		/// The logged-in user listens to their own position, experience, sector and character
		/// events. Any other user listens to changes of this note only (filtered by id), to
		/// alliance notes and to the favourites list.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			if (_userId == AppModel.UserId)
			{
				Subscriber.Enable(user.Units.OnMapPosChanged);
				Subscriber.Enable(user.Experience.OnChanged);
				Subscriber.Enable(user.Experience.OnLevelChanged);
				Subscriber.Enable(user.Sector.OnUserInfoChanged);
				Subscriber.Enable(user.Character.OnCharacterChanged);
			}
			else if (_userId > 0)
			{
                Subscriber.Enable<long>(AppModel.UserNotes.NoteChanged, n => n == _userId);
				Subscriber.Enable(AppModel.AllianceNotes.NotesChanged);
				Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			// Falls back to the current cluster only when SetStatic never supplied one.
			if (!_clusterId.HasValue)
				_clusterId = AppModel.Auth.GetCurrentClusterId();

			if (OldNote == null) OldNote = AppModel.UserNotes[_userId];

			UpdateProperties(user);
		}

		private void UpdateProperties(UserReadContext user)
		{
			// A pinned StaticNote always wins, so store updates do not reach a static context.
			var note = StaticNote ?? AppModel.UserNotes[_userId];

			// With no note, the sector and map show placeholders while Level, alliance and
			// experience keep their earlier values.
			if (note == null)
			{
				SectorName.Set("???");
				RefreshMapPos(null);
				Status.Set(string.Empty);

				IsCurrentUser.Set(false);
				IsFavoriteUser.Set(false);

				AvatarContext.SetLapidus();
			}
			else
			{
				SectorName.Set(note.SectorName);

				RefreshMapPos(note);
				RefreshExperienceAndFlags(user, note);
				RefreshStatus(note);

				Level.Set(note.Level);
				UserMapStateId.Set((int)note.MapStateId);

				ActiveVIPLevel = note.ActiveVipLevel;

				// Three alliance cases: no alliance, a live note read from the AllianceNotes
				// cache, or a pinned note that needs a server request.
				if (!note.AllianceId.HasValue)
				{
					AvatarContext.Set(note);

					AllianceName.Set(string.Empty);
				}
				else if (StaticNote == null)
				{
					var allianceNote = AppModel.AllianceNotes[note.AllianceId.Value];
					SetAllianceInfo(allianceNote);

					AvatarContext.Set(note, allianceNote);
				}
				else if (!_allianceNotesCmdStarted)
				{
					// The flag is set before Execute, so a refresh that runs again while the
					// request is pending takes the final branch and shows the avatar without
					// alliance data.
					_allianceNotesCmdStarted = true;

					// For example, the first request always refreshes the cache. After one success
					// it refreshes the cache only if the app is active and the cluster matches the
					// current one.
					var updateCache = !_allianceNotesGot ||
					                  (AppModel.IsActive && _clusterId == AppModel.Auth.GetCurrentClusterId());

					var cmd = new AllianceGetNotesCmd(new List<long> {note.AllianceId.Value}, updateCache);
					if (_clusterId != null)
						cmd.SetCluster(_clusterId.Value);

					// IfFinished clears the flag whatever the outcome, so the next
					// UpdateProperties can send another request.
					cmd
						.IfOk(delegate(IGameCmd _)
						{
							// Marked as fetched even when the response has no data.
							_allianceNotesGot = true;

							var typedCmd = (AllianceGetNotesCmd) _;
							if (typedCmd.Response.Dto == null)
							{
								return;
							}

							// If the alliance is missing from the response, the result is null and
							// SetAllianceInfo only clears the name.
							var allianceNote = typedCmd.Response.Dto.FirstOrDefault(a => a.Id == note.AllianceId.Value);

							SetAllianceInfo(allianceNote);

							AvatarContext.Set(note, allianceNote);
						})
						.IfFinished(_ => { _allianceNotesCmdStarted = false; })
						.Execute();
				}
				else
				{
					AvatarContext.Set(note);
				}
			}
		}

		/// <summary>
		/// On null only AllianceName is cleared. ExtendedAllianceName and AvatarAbr keep their
		/// earlier values.
		/// </summary>
		private void SetAllianceInfo(AllianceNote allianceNote)
		{
			var allianceName = string.Empty;

			if (allianceNote != null)
			{
				allianceName = allianceNote.Name;
				ExtendedAllianceName.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"), allianceNote.Name));
				AvatarAbr.Set(allianceNote.ShortName);
			}

			AllianceName.Set(allianceName);
		}

		private void RefreshMapPos(UserNote note)
		{
			// Relies on MapStateId ordering: only states up to ActiveMoving show coordinates. Any
			// other state, or a missing position, shows "??".
			var hasMapPos = note != null && note.MapPos != null && note.MapStateId <= MapStateId.ActiveMoving;

			MapPos.Set(LocationsHelper.GetMapPosString(hasMapPos ? note.MapPos : null));
			MapPosX.Set(!hasMapPos ? "??" : note.MapPos.X.ToString());
			MapPosY.Set(!hasMapPos ? "??" : note.MapPos.Y.ToString());
		}

		private void RefreshExperienceAndFlags(UserReadContext user, UserNote note)
		{
			if (user != null)
			{
				IsCurrentUser.Set(_userId == AppModel.UserId);

				// With no favourite entry, or no icon for it, IsFavoriteUser is cleared and
				// FavUserTypeId gets the no-icon value -1.
				var favoriteUser = user.KnownUsers.GetFavoriteUser(_userId);
				var favUserImageIndex = favoriteUser != null
					? AvatarHelper.GetFavoriteUserIconTypeId(favoriteUser.TypeId)
					: -1;
				IsFavoriteUser.Set(favUserImageIndex != -1);
				FavUserTypeId.Set(favUserImageIndex);
			}
			else
				IsCurrentUser.Set(false);

			// Progress is measured inside the current level. With PointsForLevel [0, 100, 250],
			// level 2 and 130 experience, CurrentExperience is 130-100=30 and
			// ExperienceForNextLevel is 250-100=150. A level of 0, or one beyond the table, gives
			// 0 and 0.
			if (IsCurrentUser.Value && user != null)
			{
				var exp = user.Experience.Experience;

				var levelData = StaticData.Current.UserLevelData.PointsForLevel;

				var level = note.Level;
				if (level > 0 && level < levelData.Length)
				{
					var levelPoints = levelData[level];
					var prevLevelPoints = levelData[level - 1];

					CurrentExperience.Set(exp - prevLevelPoints);
					ExperienceForNextLevel.Set(levelPoints - prevLevelPoints);
					return;
				}
			}

			CurrentExperience.Set(0);
			ExperienceForNextLevel.Set(0);
		}

		private void RefreshStatus(UserNote note)
		{
			// While the app is inactive, the status properties keep their previous values.
			if (!AppModel.IsActive)
				return;

			// Only users in state Active or ActiveMoving get a relation status. Every other state
			// clears it.
			if (note.MapStateId != MapStateId.Active && note.MapStateId != MapStateId.ActiveMoving)
			{
				UserStatusIndex.Set(0);
				Status.Set(string.Empty);
				return;
			}

			// UserStatusIndex is 1 for Ally and Helper, 2 for Enemy and 0 for every other status.
			switch (AppModel.UserNotes.GetUserNoteStatus(note))
			{
				case UserNote.UserNoteStatus.Ally:
					UserStatusIndex.Set(1);
					Status.SetLocalizedValue("common-UserNoteStatus-Ally");
					break;
				case UserNote.UserNoteStatus.DemoUser:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-DemoUser");
					break;
				case UserNote.UserNoteStatus.Enemy:
					UserStatusIndex.Set(2);
					Status.SetLocalizedValue("common-UserNoteStatus-Enemy");
					break;
				case UserNote.UserNoteStatus.Foe:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-Foe");
					break;
				case UserNote.UserNoteStatus.Friend:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-Friend");
					break;
				case UserNote.UserNoteStatus.Helper:
					UserStatusIndex.Set(1);
					Status.SetLocalizedValue("common-UserNoteStatus-Helper");
					break;
				case UserNote.UserNoteStatus.NewUser:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-NewUser");
					break;
				default:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-UnknownUser");
					break;
			}
		}

		public void OnNoteAddClick()
		{
			using (var user = AppModel.ReadUser())
			{
			    // Popups close before the limit check, so they are gone even when the limit
			    // message box is shown instead of the note popup.
			    AppViewModel.Popups.CloseAllPopups();

			    if (!user.KnownUsers.CanAddFavoriteUser(UserId))
                {
			        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-knownUsers-limitExceeded"), DialogResult.Ok);
			        return;
			    }

                AppViewModel.Alerts.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State { UserId = _userId } );
			}
		}

		public void OnAvatarClick()
		{
			// Ignored while the app is inactive or when no user is selected.
			if (!AppModel.IsActive || _userId < 0)
				return;

			using (var user = AppModel.ReadUser())
			{
			    // The logged-in user opens their own info form. Anyone else opens the other-user
			    // form with this id.
			    if (user.Id == _userId)
			        AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);
			    else
			        AppViewModel.Forms.Open(FormType.AnotherUserInfoForm, new AnotherUserInfoContext.State { UserId = _userId });
			}
		}

	}
}
