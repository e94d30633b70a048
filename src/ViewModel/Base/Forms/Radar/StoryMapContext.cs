namespace Assets.ViewModel.Base.Forms.Radar
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.SideMissions;

	/// <summary>
	/// The campaign map: one node per level-up level and one per step of the current story. The
	/// nodes are made once, when the context is first refreshed with a user, and are switched on
	/// and off with it.
	/// </summary>
	public class StoryMapContext : RefreshableContext
	{
		private readonly List<StoryMapItemContext> _levelUpMissions = new List<StoryMapItemContext>();
		private readonly List<StoryMapItemContext> _sideMissions = new List<StoryMapItemContext>();
		private int _maxWonLevel;

		/// <summary>
		/// Raised once the nodes have been made.
		/// </summary>
		public event Action Initialized;

		public ReadOnlyCollection<StoryMapItemContext> LevelUpMissions
		{
			get { return _levelUpMissions.AsReadOnly(); }
		}

		public ReadOnlyCollection<StoryMapItemContext> SideMissions
		{
			get { return _sideMissions.AsReadOnly(); }
		}

		/// <summary>
		/// Index of the level-up node that opens next: the one after the highest level won.
		/// </summary>
		public int GetLastLevelUpUnlockedItem()
		{
			return Math.Max(0, Math.Min(_maxWonLevel, _levelUpMissions.Count - 1));
		}

		protected override void Initialize(UserReadContext user)
		{
			for (var level = 1; level <= StaticData.Current.RaidLevelupLocationMaxLevel; level++)
				_levelUpMissions.Add(new StoryMapItemContext().Set(level));

			int storyId;
			int stepId;
			SideMissionContext.GetCurrentStory(user, out storyId, out stepId);
			var storyType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(t => t.StoryId == storyId);
			if (storyType != null)
			{
				var index = 1;
				foreach (var step in storyType.Steps)
				{
					_sideMissions.Add(new StoryMapItemContext().Set(index, step.StoryId, step.StepId, index, step.Name));
					index++;
				}
			}

			if (Enabled)
				EnableChildren();

			if (Initialized != null)
				Initialized();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Raids.LocationChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			_maxWonLevel = user.Raids.MaxWonLevel;
		}

		protected override void EnableChildren()
		{
			base.EnableChildren();
			foreach (IContext item in _levelUpMissions.Concat(_sideMissions))
				item.Enable();
		}

		protected override void DisableChildren()
		{
			foreach (IContext item in _levelUpMissions.Concat(_sideMissions))
				item.Disable();
			base.DisableChildren();
		}
	}
}
