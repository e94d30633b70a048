/*
 * One avatar slot that can show a user, a raid location, a mine or a tower. Each Set overload
 * fills the matching child context and writes the matching AvatarTypes value as an int to
 * AvatarType. Child contexts are never cleared, so the ones not selected keep their earlier data.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Raids;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{

  public class AvatarExtendedContext : SimpleContext
  {

    /// <summary>
    /// AvatarType stores these values as ints, so reordering the members changes what each stored
    /// number means.
    /// </summary>
    public enum AvatarTypes
    {
      UserAvatar,
      RaidLocation,
      MineLocation,
      TowerLocation,
    }

    public readonly IntProperty AvatarType = new IntProperty();
    public readonly AvatarContext UserAvatarContext = new AvatarContext();
    public readonly LocationAvatarContext RaidLocationAvatarContext = new LocationAvatarContext();
    public readonly LocationAvatarContext MineLocationAvatarContext = new LocationAvatarContext();
    public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();

    public AvatarExtendedContext()
    {

    }

    public void Set(UserNote userNote)
    {
      UserAvatarContext.Set(userNote);
      AvatarType.Set((int)AvatarTypes.UserAvatar);
    }

    public void Set(LocationNote locationNote)
    {
      // Any location note that is not a mine goes to the tower avatar. Raid locations come in
      // through their own overload.
      if (locationNote.IsMine)
      {
        MineLocationAvatarContext.Set(locationNote);
        AvatarType.Set((int)AvatarTypes.MineLocation);
      }
      else
      {
        TowerAvatarContext.Set(locationNote);
        AvatarType.Set((int)AvatarTypes.TowerLocation);
      }
    }

    public void Set(RaidLocation raidLocation)
    {
      RaidLocationAvatarContext.Set(raidLocation);
      AvatarType.Set((int)AvatarTypes.RaidLocation);
    }

    public void SetMorgana()
    {
      // Fixed avatars only go through the user avatar, so AvatarType is reset to UserAvatar.
      UserAvatarContext.SetMorgana();
      AvatarType.Set((int)AvatarTypes.UserAvatar);
    }

  }
}
