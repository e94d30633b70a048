/*
 * On each open, picks the quest-info module prefab that matches the current quest's type and then
 * refreshes the context from the user. The module is reloaded only when the type has changed or
 * the loader no longer holds an instance. The quest type is an int index into QuestInfoPrefabs,
 * and _currentQuestTypeId remembers the last loaded index.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Managing;
using UnityEngine;
using FormContext=Assets.ViewModel.Base.Forms.Questinfo.QuestInfoContext;

namespace Assets.Views.Base.Forms
{
	public class QuestInfoForm : Form<FormContext>
	{
		#region Fields

		public WidgetModuleLoader ModuleLoader;

		public GameObject[] QuestInfoPrefabs = new GameObject[5];

		/// <summary>
		/// Starts at -1 so the first open always loads a module.
		/// </summary>
		private int _currentQuestTypeId = -1;

		#endregion

		public override FormType Type 
		{
			get { return FormType.QuestInfoForm; }
		}

        protected override void OnOpened()
		{
			int questType;
			using (var user = AppModel.ReadUser())
			{
				var questState = Context.CurrentState.QuestState.Get(user);
				// With no current quest state, the form returns before loading a module or
				// refreshing the context.
				if (questState == null) return;
				questType = (int)QuestsUtils.GetQuestType(questState.Completions, user.Quests[questState.QuestId]);
			}

            if (questType != _currentQuestTypeId || (ModuleLoader != null && ModuleLoader.Instance == null)) // Resets if questType has changed or if form was closed, destroyed
			{
				_currentQuestTypeId = questType;

				// Guards the index into QuestInfoPrefabs; for example, with the default five
				// slots, a quest type of 5 throws here.
				if (QuestInfoPrefabs.Length <= questType)
					throw new System.InvalidOperationException("QuestInfoForm: Quest info types were not set!");
				var prefab = QuestInfoPrefabs[questType];
				if (prefab == null)
					throw new System.InvalidOperationException("QuestInfoForm: One of QuestType prefabs is null");
				if (ModuleLoader == null)
					throw new System.InvalidOperationException("QuestInfoForm: WidgetModuleLoader component was not found");

				//IMPORTANT: Clear previous construction inside
				Context.CurrentContext.ClearBindingDependencies();
				// The old value is cleared before the template is replaced and reloaded, so the
				// new module binds to a context that no longer carries the previous quest's
				// construction.
				Context.CurrentContext.SetValue(null);
				ModuleLoader.ModuleTemplate = prefab;
				ModuleLoader.LoadOnDemand(true);
			}
			
			// Runs on every open, including when the module was kept, so the content reflects the
			// user's current data.
			using (var user = AppModel.ReadUser())
			{
				Context.RefreshContext(user);
			}
		}
	}
}
