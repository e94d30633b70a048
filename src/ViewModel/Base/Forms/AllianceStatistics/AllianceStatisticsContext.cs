/*
 * Builds the alliance statistics form. A tab picks the troop kind, one drop-down filters by troop
 * group and another picks the sort order, and each of these changes calls MarkAsDirty. Refresh
 * turns every alliance member into a State through GetItems, fills StatisticsItems from those
 * states, sorts them with Sort and then updates the filter and empty-list flags. The tab value is
 * copied into _troopsKindId, and TroopsGroup reads it back, so group filtering follows the tab
 * handled in TabIndexOnOnChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.AllianceStatistics
{
	public class AllianceStatisticsContext : FormContext
	{
		/// <summary>
		/// The order must match the SortType drop-down labels set in Initialize, because Sort casts
		/// the selected index straight to this enum.
		/// </summary>
		public enum SortTypes
		{
			Rank,
			Name,
			TroopsCount,
			Power,
			ChangingRise
		}
		
		public readonly DropDownContext TroopsType = new DropDownContext();

		public readonly DropDownContext SortType = new DropDownContext();
		
		public readonly BoolProperty NoStatistics = new BoolProperty();

		public readonly BoolProperty ShowTroopsFilter = new BoolProperty();

		public readonly IntProperty TabIndex = new IntProperty(); 

		public readonly Collection<MemberStatisticsItemContext> StatisticsItems = new Collection<MemberStatisticsItemContext>(); 

		private TroopsKindId _troopsKindId;

		/// <summary>
		/// Maps the troop drop-down index to a group: 0 means all groups and yields null, 1 to 4
		/// follow the labels in Initialize, and any other index also yields null. On the recon tab
		/// it is null whatever the drop-down shows.
		/// </summary>
		private TroopsGroupId? TroopsGroup
		{
			get
			{
				if (_troopsKindId == TroopsKindId.Recon)
				{
					return null;
				}
				switch (TroopsType.Index)
				{
					case 0:
						return null;
					case 1:
						return TroopsGroupId.Infantry;
					case 2:
						return TroopsGroupId.Armoured;
					case 3:
						return TroopsGroupId.Artillery;
					case 4:
						return TroopsGroupId.Aerospace;
				}
				return null;
			}
		} 

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-embassyForm-statisticsInfoTitle");

			// Label order fixes the index mapping in TroopsGroup, so reordering these keys changes
			// which group each entry filters.
			var troopsTypes = new[]
			{
				"forms-troopsInfo-filterAll",
				"forms-common-troopsGroupIdInfantry",
				"forms-common-troopsOrderIdArmoured",
				"forms-common-troopsOrderIdArtillery",
				"forms-common-troopsOrderIdAerospace"
			};

			// Keys follow SortTypes order, so index 2 selects TroopsCount and index 4 selects
			// ChangingRise.
			var sortTypes = new[] 
			{
				"forms-allianceStatistics-sortRank",
				"forms-allianceStatistics-sortName",
				"forms-allianceStatistics-sortTroops",
				"forms-allianceStatistics-sortForce",
				"forms-allianceStatistics-sortRise"
			};

			// Both lists start at index 0, which means all groups and sorting by rank.
			TroopsType.Set(troopsTypes, 0, true);
			SortType.Set(sortTypes, 0, true);
		}

		protected override void OnEnabled()
		{
			// The same method groups are removed in OnDisabled, so each enable and disable pair
			// adds no extra handler.
			TabIndex.OnChange +=TabIndexOnOnChange;
			TroopsType.OnItemSelected += MarkAsDirty;
			SortType.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			TabIndex.OnChange -= TabIndexOnOnChange;
			TroopsType.OnItemSelected -= MarkAsDirty;
			SortType.OnItemSelected -= MarkAsDirty;
		}

        protected void TabIndexOnOnChange()
        {
			// The tab index is cast directly to TroopsKindId, so the tab order must match that
			// enum.
			_troopsKindId = (TroopsKindId)TabIndex.Value;

			MarkAsDirty();
        }

		protected override void Refresh(UserReadContext user)
		{
			// Items are filled before sorting because Sort reads values that each item computes
			// from its State when it is set.
			CollectionUtils.Set(StatisticsItems, GetItems(user));
			StatisticsItems.Sort(Sort);

			// Recon hides the group filter, and TroopsGroup ignores its index there.
			ShowTroopsFilter.Set(_troopsKindId != TroopsKindId.Recon);

			// Checked after the list is filled, so an alliance with no members shows the empty
			// state.
			NoStatistics.Set(StatisticsItems.Count == 0);

		}

		/// <summary>
		/// Lazy iterator that yields one State per member, in membership order, as the caller
		/// enumerates it.
		/// </summary>
		private IEnumerable<MemberStatisticsItemContext.State> GetItems(UserReadContext user)
		{
			Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> towerDefence = new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>();
			IEnumerator<AllianceMember> userEnumerator = user.Alliance.Membership.Members.GetEnumerator();

			while (userEnumerator.MoveNext())
			{
				AllianceMember member = userEnumerator.Current;

				// KindId comes from TabIndex directly, while GroupId goes through TroopsGroup and
				// so is null on the recon tab.
				yield return new MemberStatisticsItemContext.State
				{
					KindId = (TroopsKindId)TabIndex.Value,
					Member = member,
					GroupId = TroopsGroup,
					TowerDefence = towerDefence.Select(tower => tower.Value.Where(stat => stat.Key == member.UserId)).Sum(stats => stats.Sum(t =>
					{
						if (TroopsGroup != null)
						{
							return t.Value.DefensivePowerByGroup[(int)TroopsGroup].Power;
						}
						return t.Value.DefensivePowerByGroup.Sum(f => f.Value.Power);
					})),
					Note = AppModel.UserNotes[member.UserId] ?? new Model.Base.Gameplay.Users.Notes.UserNote(member.GameDataSummary, member.GeoLocation.ClusterCount)
				};
			}
		}

		/// <summary>
		/// Rank sorts ascending. Troop count, power and rise are negated so they sort descending:
		/// powers 500 and 800 put 800 first. An unknown index falls back to name.
		/// </summary>
		private int Sort(MemberStatisticsItemContext a, MemberStatisticsItemContext b)
		{
			switch ((SortTypes) SortType.Index)
			{
				case SortTypes.Rank:
					return a.RankId.CompareTo(b.RankId);
				case SortTypes.Name:
					return SortByName(a, b);
				case SortTypes.TroopsCount:
					return -a.Troopers.Value.CompareTo(b.Troopers.Value);
				case SortTypes.Power:
					var val = a.CurrentValue.Value;
					return -val.CompareTo(b.CurrentValue.Value);
				case SortTypes.ChangingRise:
					return -a.Changes.CompareTo(b.Changes);
			}
			return SortByName(a, b);
		}

		private static int SortByName(MemberStatisticsItemContext a, MemberStatisticsItemContext b)
		{
			var noteA = AppModel.UserNotes[a.User.UserId];
			var noteB = AppModel.UserNotes[b.User.UserId];
			// If either member has no cached note, the pair compares as equal, so those members
			// get no name order.
			if (noteA == null || noteB == null)
			{
				return 0;
			}
			return string.Compare(noteA.SectorName, noteB.SectorName, StringComparison.Ordinal);
		}
	}
}
