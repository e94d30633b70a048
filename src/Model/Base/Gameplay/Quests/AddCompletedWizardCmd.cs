/*
 * Game command that marks wizards as completed locally before its server call and records which
 * ones it actually added. On error it removes exactly those, and wizards that were already
 * completed are never touched.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Quests
{
	public class AddCompletedWizardCmd : GameCmdNoResult<WizardKindId[]>
	{
		private readonly WizardKindId[] _wizards;
		private readonly List<WizardKindId> _addedWizards;

		public AddCompletedWizardCmd(params WizardKindId[] wizards)
			: base()
		{
			EventCategory = EventCategory.Quests;
			_wizards = wizards;
			_addedWizards = new List<WizardKindId>();
			Init("AddCompletedWizard", wizards);
		}

		/// <summary>
		/// Returns true only when every wizard was already completed, and also for an empty list.
		/// The value goes to the base command as its start result.
		/// </summary>
		protected override bool OnStarting()
		{
			var allCompleted = true;
			using (var u = AppModel.EditUser())
			{
				foreach (var wizardId in _wizards)
				{
					if (!u.Quests.IsWizardCompleted(wizardId))
					{
						u.Quests.AddCompletedWizard(wizardId);
						_addedWizards.Add(wizardId);
						allCompleted = false;
					}	
				}
			}
			return allCompleted;
		}

		protected override void OnOk()
		{
		}

		/// <summary>
		/// Rolls back only the wizards this command added, so completions from earlier stay in
		/// place.
		/// </summary>
		protected override void OnError(FaultDto faultDto)
		{
			base.OnError(faultDto);
			using (var u = AppModel.EditUser())
			{
				foreach (var wizardId in _addedWizards)
				{
					u.Quests.RemoveCompletedWizard(wizardId);
				}
			}
		}
	}
}
