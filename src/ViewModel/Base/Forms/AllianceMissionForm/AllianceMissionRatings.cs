/*
 * Builds the member rating list for one alliance mission and keeps it sorted by the criterion
 * chosen in a dropdown. SetMissionId must be called first, or Refresh finds no mission. Refresh
 * creates one row per alliance member with that member's progress, sorts the rows, numbers them
 * and publishes them. While the context is enabled, dropdown selections are wired to MarkAsDirty,
 * and _lastSorting together with _userShown decides whether a refresh actually republishes.
 * OnShowUser switches between only the current user's row and the full list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
  public class AllianceMissionRatings : RefreshableContext
  {
    public readonly BoolProperty NoRatingsYet = new BoolProperty();
    public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();
    /// <summary>
    /// The sort applied by the last publish; null forces the next refresh to rebuild.
    /// </summary>
    private SortType? _lastSorting;
    /// <summary>
    /// True while Members is filtered down to the current user's row.
    /// </summary>
    private bool _userShown;
    private long _missionId;
    public readonly DropDownContext MembersDropDown;
    public readonly Collection<AllianceMissionRatingItemContext> Members;
    public readonly StringProperty ButtonText;

    public AllianceMissionRatings()
    {
      this.MembersDropDown = new DropDownContext();
      this.Members = new Collection<AllianceMissionRatingItemContext>();
      this.ButtonText = new StringProperty();
    }

    protected override void Initialize( UserReadContext user )
    {
      this.MembersDropDown.Set( (SmartIEnumerable<string>) AllianceMissionsHelper.SortingListStrings, 0, true );
    }

    protected override void OnEnabled()
    {
      this.MembersDropDown.OnItemSelected += this.MarkAsDirty;
    }

    protected override void OnDisabled()
    {
      // Clearing the last sorting makes the first refresh after re-enabling rebuild the list, even
      // when the dropdown index is unchanged.
      this._lastSorting = new SortType?();
      this.MembersDropDown.OnItemSelected -= this.MarkAsDirty;
    }

    protected override void Refresh( UserReadContext user )
    {
      // While alliance data is loading, or the mission id is not found, the previously published
      // list stays as it is.
      if (user.Alliance.IsLoading)
        return;
      AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission( this._missionId );
      if (allianceMission == null)
        return;
      // A mission with no accumulated value shows the empty state without building any rows.
      if (allianceMission.Value <= 0.0)
      {
        this.NoRatingsYet.Set( true );
      }
      else
      {
        // The text is reset on each rebuild because a rebuild always leaves the "show me" filter.
        this.ButtonText.Set( Localizer.Instance.Localize( "forms-allianceMembersForm-showMe" ) );
        List<AllianceMissionRatingItemContext> list = this.GetRatingsList( user, allianceMission ).ToList<AllianceMissionRatingItemContext>();
        SortType index = (SortType) this.MembersDropDown.Index;
        // Republishing is skipped when the sort is unchanged and the full list is shown. After
        // OnShowUser, _userShown forces a rebuild even with the same sort.
        if (!this._userShown && this._lastSorting.HasValue && this._lastSorting.Value == index)
          return;
        this._userShown = false;
        // Points sort descending, Rank ascending by numeric enum value, Level descending through
        // the negated comparison, and Name by ordinal string order.
        switch (index)
        {
          case SortType.Points:
            list.Sort( ( context, itemContext ) => itemContext.TotalPoints.CompareTo( context.TotalPoints ) );
            break;
          case SortType.Rank:
            list.Sort( ( context, itemContext ) => context.Rank.CompareTo( itemContext.Rank ) );
            break;
          case SortType.Level:
            list.Sort( ( context, itemContext ) => -context.Level.CompareTo( itemContext.Level ) );
            break;
          case SortType.Name:
            list.Sort( ( context, itemContext ) => string.CompareOrdinal( (string) context.Name, (string) itemContext.Name ) );
            break;
        }
        this._lastSorting = new SortType?( index );
        // Indexes are 0-based and follow the order after sorting.
        for (int i = 0; i < list.Count; ++i)
          list[i].SetIndex( i );
        this.Members.Set( (IEnumerable<AllianceMissionRatingItemContext>) list );
        this.NoRatingsYet.Set( list.Count == 0 );
        // The "show me" button appears only when there is at least one row and the alliance has
        // more than one member.
        this.ShowMyButtonVisibility.Set( !this.NoRatingsYet.Value && user.Alliance.Membership.Members.Count() > 1 );
      }
    }

    public void SetMissionId( long id )
    {
      this._missionId = id;
    }

    private IEnumerable<AllianceMissionRatingItemContext> GetRatingsList( UserReadContext user, AllianceMission mission )
    {
      double points;
      AllianceMissionRatingItemContext item;
      foreach (AllianceMember member in user.Alliance.Membership.Members)
      {
        points = user.Alliance.Missions.GetUserProgress( mission, member.UserId );
        item = new AllianceMissionRatingItemContext();
        // Progress is rounded to a whole number before the row formats it, and each call creates
        // fresh rows.
        item.Set( member.UserId, System.Math.Round( points ), member.RankId, member.UserId == user.Id );
        yield return item;
      }
    }

    public void OnShowUser()
    {
      // A second press returns to the full list by marking the context dirty. The rebuild in
      // Refresh then clears _userShown and restores the button text.
      if (this._userShown)
      {
        this.MarkAsDirty();
      }
      else
      {
        this.ButtonText.Set( Localizer.Instance.Localize( "forms-allianceMissionForm-showAll" ) );
        this._userShown = true;
        // Filters the rows already published and keeps only the IsYou rows, so their sort order
        // and indexes are unchanged.
        IEnumerable<AllianceMissionRatingItemContext> members = this.Members.Where<AllianceMissionRatingItemContext>( m => m.IsYou.Value );
        this.Members.Set( members );
      }
    }

    /// <summary>
    /// Refresh casts the dropdown's selected index directly to this enum, so these values must stay
    /// in the same order as the sorting list items.
    /// </summary>
    public enum SortType
    {
      Points,
      Rank,
      Level,
      Name,
    }
  }
}
