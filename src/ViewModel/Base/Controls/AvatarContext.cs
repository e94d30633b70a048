/*
 * Binds a user's avatar, level and alliance emblem for display. Clicking it can jump the map to
 * that user after a Yes/No confirmation. Both Set overloads ignore a null note and look up the
 * alliance note by AllianceId when one is needed. SetMorgana and SetLapidus fill in fixed avatars
 * and clear the stored note, which leaves the click with nothing to act on.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
  public class AvatarContext : SimpleContext
  {
    public readonly IntProperty CurrentLevel = new IntProperty();

    public readonly StringProperty Avatar = new StringProperty(InitialAvatarIndex);

    public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

    public readonly BoolProperty HasAnAlliance = new BoolProperty();

    private UserNote _userNote;

    /// <summary>
    /// This is the Avatar value shown until one of the Set methods writes a real avatar.
    /// </summary>
    const string InitialAvatarIndex = "-1";

    public AvatarContext()
    {
    }

    public void Set(UserNote userNote)
    {
      // A null note returns early and leaves the previous avatar, level and alliance values in
      // place.
      if (userNote == null)
      {
        return;
      }
      AllianceNote allianceNote = null;
      if (userNote.AllianceId != null)
      {
        allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
      }

      Set(userNote, allianceNote);
    }

    public void Set(UserNote userNote, AllianceNote allianceNote)
    {
      if(userNote == null)
      {
        return;
      }

      // The lookup runs only when the caller passed no alliance note but the user has an
      // AllianceId, so an alliance note the caller supplies is always kept.
      if (allianceNote == null && userNote.AllianceId != null)
      {
        allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
      }
      _userNote = userNote;
      
      Avatar.Set(AvatarHelper.GetAvatarString(_userNote));
      CurrentLevel.Set(userNote.Level);
      if (allianceNote != null)
      {
        HasAnAlliance.Set(true);
        AllianceEmblemData emblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
        AllianceEmblem.Set(emblemData, allianceNote.Name);
      }
      else
      {
        // The emblem keeps its previous data, and only HasAnAlliance reports that there is no
        // alliance.
        HasAnAlliance.Set(false);
      }
    }

    public void SetMorgana()
    {
      Avatar.Set("enemy");
      CurrentLevel.Set(0);
      HasAnAlliance.Set(false);
      // Clearing the note makes OnAvatarClick do nothing for this fixed avatar.
      _userNote = null;
    }

    public void SetLapidus()
    {
      Avatar.Set("edifier");
      // This method writes a fixed level instead of reading one from a note.
      CurrentLevel.Set(124);
      HasAnAlliance.Set(false);
      _userNote = null;
    }

    /// <summary>
    /// Callers can set this to false to turn off map navigation from the avatar.
    /// </summary>
    public bool GoToSectorEnabled = true;

    public void OnAvatarClick()
    {
      // Navigation needs an active app and a stored note with a map position. The note's
      // MapStateId must also come before ActiveMoving in the enum. Clicking your own avatar does
      // nothing.
      if (GoToSectorEnabled && AppModel.IsActive && _userNote != null && _userNote.MapPos != null && _userNote.MapStateId < Model.Base.Gameplay.Map.MapStateId.ActiveMoving)
      {
        if (_userNote.Id == AppModel.UserId)
        {
          return;
        }
        // The callback reads the _userNote field when the user answers, so a Set call made while
        // the box is open changes which user the map opens on.
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
          {
            if (result != DialogResult.Yes)
            {
              return;
            }
            AppViewModel.CloseAllPopups();
            AppViewModel.MainScene.OpenMap(_userNote);
            AppViewModel.Forms.Close();
          });
      }
    }
  }
}
