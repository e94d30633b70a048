/*
 * Holds the display state of one row in an alliance mission rating list. Set fills the bindable
 * properties from a member's points, rank and "is you" flag, then pulls name, level, coordinates
 * and avatar from the user notes store. SetIndex records the row's position after the owning list
 * has sorted it. The read-only Rank, Level and TotalPoints values are what that list sorts by.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
  public class AllianceMissionRatingItemContext : SimpleContext
  {
    public readonly BoolProperty IsYou = new BoolProperty();
    public readonly StringProperty Points = new StringProperty();
    public readonly StringProperty RankImage = new StringProperty();
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty Coords = new StringProperty();
    public readonly AvatarContext AvatarContext = new AvatarContext();
    private int _index;
    private int _rank;
    private int _level;
    private double _points;

    public int Index
    {
      get
      {
        return this._index;
      }
    }

    public int Rank
    {
      get
      {
        return this._rank;
      }
    }

    public int Level
    {
      get
      {
        return this._level;
      }
    }

    public double TotalPoints
    {
      get
      {
        return this._points;
      }
    }

    public void Set(long userId, double points, AllianceMemberRankId rank, bool isYou)
    {
      this.IsYou.Set(isYou);
      this.RankImage.Set(rank.ToString());
      // The enum is kept as its numeric value so rows can be ordered by it, while RankImage gets
      // the enum's name.
      this._rank = (int) rank;
      this._points = points;
      // Points up to 1000 are shown raw, and larger totals in thousands with one decimal plus a
      // localized suffix. For example, 850 gives "850", 1049 rounds to 1.0 and still shows "1049",
      // and 12345 gives "12.3" plus the suffix.
      double thousands = System.Math.Round(points / 1000.0, 1);
      this.Points.Set(thousands <= 1.0 ? string.Format("{0}", points) : string.Format("{0}{1}", thousands, Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("command-shortening-thousand")));
      Assets.Model.Base.Gameplay.Users.Notes.UserNote userNote = Assets.Model.Base.AppModel.UserNotes[userId];
      // Without a note, level, name, coordinates and avatar keep their previous values, which are
      // the defaults for a freshly created row.
      if (userNote == null)
        return;
      this._level = userNote.Level;
      this.Name.Set(userNote.SectorName);
      this.Coords.Set(userNote.MapPos == null ? "x:?; y:?" : string.Format("x:{0}; y:{1}", userNote.MapPos.X, userNote.MapPos.Y));
      this.AvatarContext.Set(userNote);
    }

    public void SetIndex(int index)
    {
      this._index = index;
    }
  }
}
