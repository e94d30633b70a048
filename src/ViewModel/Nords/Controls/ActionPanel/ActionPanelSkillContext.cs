/*
 * Drives the action-panel entry for the skill the user is researching. It listens to skill changes
 * and the normalized tick. Every value comes from user.Skills.ResearchingSkill: the construction
 * info for timing, the instant-skill boost price, the icon index and the name. Boosting sends
 * BuySkillBoostCmd for CurrentItem, and OpenForm shows the user info form on its Skills tab.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Skills;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.ActionPanel;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Nords.Forms.UserInfo;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
	public class ActionPanelSkillContext : ActionPanelBaseHeroContext<Skill>
	{
		public ActionPanelSkillContext() { }

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable<Skill>(user.Skills.OnChanged);
			Subscriber.EnableOnNormalized();
		}

		protected override UserRef<Skill> GetCurrentItem(UserReadContext user)
		{
			return new UserRef<Skill>(user, user.Skills.ResearchingSkill);
		}

		protected override ConstructionObjInfo GetItem(UserReadContext user)
		{
			var researchingSkill = user.Skills.ResearchingSkill;
			// Null when no skill is being researched, so the base gets no timing info.
			return researchingSkill == null ? null : researchingSkill.ConstructionInfo;
		}

		protected override Resources GetBoostCost(UserReadContext user)
		{
			// The price is looked up by the InstantSkill boost type and the researching skill's
			// type id. It reads ResearchingSkill directly instead of going through CurrentItem.
			return user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, user.Skills.ResearchingSkill.TypeId);
		}

		#region Actions

		public override void OpenForm()
		{
			AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new NordsUserInfoContext.State
			{
				TabToOpen = NordsUserInfoContext.Tab.Skills,
			});
		}

		protected override void ExecuteBoostCmd()
		{
			new BuySkillBoostCmd(CurrentItem, null).Execute();
		}

		[SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
		protected override BoostContext.State GetBoostContex()
		{
			return new BoostContext.State(CurrentItem);
		}

		#endregion

		protected override void SetProperty(UserReadContext user)
		{
			var currentSkill = user.Skills.ResearchingSkill;
			// SkillsHelper maps the skill type to an icon index, which is stored in the shared
			// InventoryItem property.
			InventoryItem.Set(SkillsHelper.GetSkillIconIndex(currentSkill.SkillType));
			Name.Set(currentSkill.SkillType.Name);
		}
	}
}
