/*
 * One row of the rank permissions table, holding five bindable permission flags for a single
 * alliance rank plus its icon sprite and localized name. Set fills the row from stored permissions
 * and records whether the viewer may edit it. Each click handler toggles one flag under the same
 * edit check. GetPermission reads a flag back by permission type so the form can assemble the
 * values it saves.
 */
namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
	using System;

	using Assets.Model.Base.Gameplay.Alliances.Data;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.AllianceStatistics;

	public class RankPermissionsItemContext : SimpleContext
	{
		public readonly BoolProperty CanChangeDiplomacy = new BoolProperty();

		public readonly BoolProperty CanSeeStatistics = new BoolProperty();

		public readonly BoolProperty CanUseAntigen = new BoolProperty();

		public readonly BoolProperty CanWriteToAllianceBoard = new BoolProperty();

		public readonly BoolProperty CanModerateChat = new BoolProperty();

		public readonly StringProperty SpriteName = new StringProperty();

		public readonly StringProperty Rank = new StringProperty();

		private AllianceMemberRankId _rankId;
		/// <summary>
		/// Taken from the changeable argument of Set; while false, every click handler leaves the
		/// flags unchanged.
		/// </summary>
		private bool _rankMayBeChanged;

		public AllianceMemberRankId RankId
		{
			get
			{
				return this._rankId;
			}
		}

		public void Set(AllianceMemberRankId rankId, bool deplomacy, bool statistics, bool antigen, bool board, bool moderate, bool changeable)
		{
			this._rankMayBeChanged = changeable;
			this._rankId = rankId;
			// The rank's numeric value indexes RankSprites directly, so the array needs an entry
			// at every rank value passed in.
			this.SpriteName.Set(AllianceRankIconHelper.RankSprites[(int)this._rankId]);
			// The key is built from the lower-cased enum name, so the Leader rank looks up
			// "ranks-leader".
			this.Rank.Set(Assets.Model.Base.Common.Localization.Localizer.Instance.Localize(string.Format("ranks-{0}", rankId.ToString().ToLower())));
			this.CanChangeDiplomacy.Set(deplomacy);
			this.CanSeeStatistics.Set(statistics);
			this.CanUseAntigen.Set(antigen);
			this.CanWriteToAllianceBoard.Set(board);
			this.CanModerateChat.Set(moderate);
		}

		/// <summary>
		/// Only the five single permission types map to a flag; any other value, including a
		/// combination of flags, returns false.
		/// </summary>
		public bool GetPermission(AlliancePermissionType type)
		{
			switch (type)
			{
				case AlliancePermissionType.Diplomatic:
					return this.CanChangeDiplomacy.Value;
				case AlliancePermissionType.Statistics:
					return this.CanSeeStatistics.Value;
				case AlliancePermissionType.Antigen:
					return this.CanUseAntigen.Value;
				case AlliancePermissionType.AllianceBoard:
					return this.CanWriteToAllianceBoard.Value;
				case AlliancePermissionType.ChatModerator:
					return this.CanModerateChat.Value;
				default:
					return false;
			}
		}

		public void OnChangeDiplomacyClick()
		{
			// The Leader row never toggles, and no row toggles unless Set received changeable
			// true; every handler below repeats this check.
			if (this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged)
			{
				this.CanChangeDiplomacy.Set(!this.CanChangeDiplomacy.Value);
			}
		}

		public void OnStatisticsClick()
		{
			if (this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged)
			{
				this.CanSeeStatistics.Set(!this.CanSeeStatistics.Value);
			}
		}

		public void OnAntigenClick()
		{
			if (this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged)
			{
				this.CanUseAntigen.Set(!this.CanUseAntigen.Value);
			}
		}

		public void OnAllianceBoardClick()
		{
			if (this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged)
			{
				this.CanWriteToAllianceBoard.Set(!this.CanWriteToAllianceBoard.Value);
			}
		}

		public void OnChatClick()
		{
			if (this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged)
			{
				this.CanModerateChat.Set(!this.CanModerateChat.Value);
			}
		}
	}
}
