/*
 * Turns one alliance member's troop statistics into display values for a single row of the
 * statistics list. Set picks the attack, defensive or intelligence stats by troop kind. It either
 * sums power and count over all groups or reads a single group, and compares current power with
 * last week's figure. The rank, note and derived values go into observable properties. Changes and
 * RankId are kept as plain properties so that the list can sort on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Alliances;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;

namespace Assets.ViewModel.Base.Forms.AllianceStatistics
{
	public class MemberStatisticsItemContext : SimpleContext, ISettableContext<MemberStatisticsItemContext.State>
	{
		/// <summary>
		/// Input built for each member by the statistics form. A null GroupId means all groups, and
		/// a null TowerDefence leaves the tower value untouched.
		/// </summary>
		public class State
		{
			public UserNote Note;
			public TroopsKindId KindId;
			public TroopsGroupId? GroupId;
			public AllianceMember Member;
			public double? TowerDefence;
		}
		
		/// <summary>
		/// The underlying values 0 and 1 are what ChangesIndicatorIcon receives.
		/// </summary>
		enum ChangesIndication
		{
			Rise,
			Fall
		}

		public readonly StringProperty RankIcon = new StringProperty();
		public readonly UserNoteContext User = new UserNoteContext();
		public readonly Property<long> Troopers = new Property<long>();
		
		public readonly IntProperty TroopsKind = new IntProperty();
		public readonly DoubleProperty CurrentValue = new DoubleProperty();
		public readonly DoubleProperty ChangesValue = new DoubleProperty();
		public readonly DoubleProperty TowerDefence = new DoubleProperty();
		public readonly IntProperty ChangesIndicatorIcon = new IntProperty();

		public double Changes
		{
			get; private set;
		}

		public int RankId
		{
			get; private set;
		}

		public void Set(State state)
		{
			RankId = (int)state.Member.RankId;
			// RankId also serves as the index into RankSprites, so every rank value needs a sprite
			// entry.
			RankIcon.Set(AllianceRankIconHelper.RankSprites[RankId]);

			User.Set(state.Note);

			double currentPoints = 0.0;
			// -1 marks missing last-week stats, and SetCorrectPointsValue then reports no change
			// rather than the full power.
			double lastWeekPower = -1;
			long troopsCount = 0;
		   
			switch (state.KindId)
			{
				case TroopsKindId.Attacking:
					currentPoints = GetTroopPower(state.Member.UserTroopsStats.AttackPowerByGroup, state.GroupId);

					if (state.Member.UserTroopsStatsLastWeek != null)
					{
						lastWeekPower = GetTroopPower(state.Member.UserTroopsStatsLastWeek.AttackPowerByGroup, state.GroupId);
					}
					troopsCount = GetTroopCount(state.Member.UserTroopsStats.AttackPowerByGroup, state.GroupId);
					break;
				case TroopsKindId.Defensive:
					currentPoints = GetTroopPower(state.Member.UserTroopsStats.DefensivePowerByGroup, state.GroupId);

					if (state.Member.UserTroopsStatsLastWeek != null)
					{
						lastWeekPower = GetTroopPower(state.Member.UserTroopsStatsLastWeek.DefensivePowerByGroup, state.GroupId);
					}

					// Only the defensive kind writes TowerDefence. Other kinds, or a null value,
					// leave whatever the property held before.
					if (state.TowerDefence != null)
					{
						TowerDefence.Set(Math.Round(state.TowerDefence.Value));
					}

					troopsCount = GetTroopCount(state.Member.UserTroopsStats.DefensivePowerByGroup, state.GroupId);
					break;
				case TroopsKindId.Recon:
					currentPoints = GetTroopPower(state.Member.UserTroopsStats.IntelligencePowerByGroup, state.GroupId);

					if (state.Member.UserTroopsStatsLastWeek != null)
					{
						lastWeekPower = GetTroopPower(state.Member.UserTroopsStatsLastWeek.IntelligencePowerByGroup, state.GroupId);

						if (state.Member.UserTroopsStatsLastWeek.AttackingIntelligencePowerByGroup != null)
						{
							lastWeekPower += GetTroopPower(state.Member.UserTroopsStatsLastWeek.AttackingIntelligencePowerByGroup, state.GroupId);
						}
					}

					troopsCount = GetTroopCount(state.Member.UserTroopsStats.IntelligencePowerByGroup, state.GroupId);

					// Recon adds attacking intelligence on top of the ordinary intelligence power
					// and count. The last-week value includes the attacking part as well, so the
					// change compares like with like.
					if (state.Member.UserTroopsStats.AttackingIntelligencePowerByGroup != null)
					{
						currentPoints += GetTroopPower(state.Member.UserTroopsStats.AttackingIntelligencePowerByGroup, state.GroupId);
						troopsCount += GetTroopCount(state.Member.UserTroopsStats.AttackingIntelligencePowerByGroup,state.GroupId);
					}
					break;
			}

			TroopsKind.Set((int)state.KindId);
			Troopers.Set(troopsCount);

			
			SetCorrectPointsValue(currentPoints, lastWeekPower);
		}

		public void SetCorrectPointsValue(double power, double lastWeekPower)
		{
			// For power 1200.4 against 1000, Changes is 200.4, the rise icon is chosen,
			// CurrentValue becomes 1200 and ChangesValue 200. A fall of 50 shows the fall icon
			// with ChangesValue 50. A zero change also shows the fall icon, because only a
			// positive change counts as a rise.
			Changes = (lastWeekPower < 0) ? 0 : power - lastWeekPower;
			ChangesIndicatorIcon.Set(Changes > 0 ? (int) ChangesIndication.Rise : (int) ChangesIndication.Fall);
			CurrentValue.Set(Math.Round(power));
			ChangesValue.Set(Math.Round(Math.Abs(Changes)));
		}

		private static double GetTroopPower(IDictionary<int,TroopsStats> troppStatses, TroopsGroupId? troopsGroupId)
		{
			// With a group, the dictionary must hold that group's key or the indexer throws.
			// Without one, the power of every group is summed.
			return troopsGroupId != null ? troppStatses[(int)troopsGroupId].Power : troppStatses.Sum(t => t.Value.Power);
		}

		private static long GetTroopCount(IDictionary<int, TroopsStats> troppStatses, TroopsGroupId? troopsGroupId)
		{
			// Same lookup rule as GetTroopPower, applied to unit counts instead of power.
			return troopsGroupId != null ? troppStatses[(int)troopsGroupId].Count : troppStatses.Sum(t => t.Value.Count);
		}
	}
} 
