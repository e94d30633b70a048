/*
 * Lists raid locations for a radar building. Refresh drops closed and untyped locations, and also
 * story locations when story raids are off. It orders the rest by level, highest first, then lets
 * SortLocations move story locations to the front. When no raid location exists at subscription
 * time, normalized ticks drive RefreshOnNormalized, which shows the time left until the next day.
 * Once locations appear it stops those ticks and marks the context dirty. ClickAddMoreLocations
 * checks the item and opens a confirmation popup that activates it.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Radar
{
	public class RadarRaidLocationsContext : RefreshableContext
	{
		private UserRef<SceneObject> _sceneObjectRef;

		public readonly Collection<RaidLocationContext> Collection = new Collection<RaidLocationContext>();
		public readonly StringProperty SearchRadius = new StringProperty();
		public readonly IntProperty FoundCount = new IntProperty();
		public readonly BoolProperty NoRaidLocations = new BoolProperty();
		public readonly BoolProperty UpdateLocationsTimeVisibility = new BoolProperty();
		public readonly BoolProperty AdditionalRaidLocationsEnabled = new BoolProperty();

		public readonly StringProperty Time = new StringProperty();

		public void Set(UserRef<SceneObject> soRef)
		{
			if(_sceneObjectRef == soRef)
				return;

			_sceneObjectRef = soRef;
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Raids.LocationsChanged);

			if(!LocationsHelper.CheckRaidLocationExistance(user))
				Subscriber.EnableOnNormalized();
		}

		protected override void Refresh(UserReadContext user)
		{
			// With no building set yet, the list and all counters keep their previous values.
			if (_sceneObjectRef.IsNull)
				return;

			var sceneObject = _sceneObjectRef.Get(user);

			var buildingInfo = sceneObject.GetBuildingLevelInfo();

			if(buildingInfo == null)
				return;

			var maxDist = buildingInfo.MineRadarRadius;

			// A missing radar radius is shown as 0.
			SearchRadius.Set(Localizer.Instance.Localize("forms-radar-rangeValue", maxDist ?? 0));

			// A null locations list counts as empty.
			var locationsToDisplay = (user.Raids.Locations ?? Enumerable.Empty<RaidLocation>()).Where(loc => !loc.Closed && loc.Type != null);

			if(!AppModel.Settings.Features.StoryRaidsEnabled)
				locationsToDisplay = locationsToDisplay.Where(loc => loc.StoryInfo == null);

			// ToList hands SortLocations a mutable list. The locations it leaves in place keep
			// their level order.
			locationsToDisplay = SortLocations(user, locationsToDisplay.OrderByDescending(loc => loc.Level).ToList());

			Collection.Set(locationsToDisplay, l =>
			{
				var context = new RaidLocationContext();
				return context.Set(user, l);
			});

			FoundCount.Set(Collection.Count);
			NoRaidLocations.Set(FoundCount == 0);
			// The countdown to new locations shows only when the list is empty and the user has a
			// map position.
			UpdateLocationsTimeVisibility.Set(FoundCount == 0 && user.MapPos != null);
			AdditionalRaidLocationsEnabled.Set(AppModel.Settings.Features.AdditionalRaidLocationsEnabled && BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user));
		}

		private static IEnumerable<RaidLocation> SortLocations(UserReadContext user, IList<RaidLocation> raidLocations)
		{
			RaidLocation storyLoc = null;
			RaidLocation previousStoryLoc = null;

			if(AppModel.Settings.Features.StoryRaidsEnabled)
			{
				// When an entry is removed, i is decremented so that the next element, which
				// shifts into slot i, is not skipped.
				for(int i = 0; i < raidLocations.Count; i++)
				{
					var loc = raidLocations[i];

					if(IsCurrentStory(user.Quests.RaidStoryState, loc))
					{
						// A current-story location takes the front slot unless a current-story
						// location already holds it; in that case it becomes the second entry.
						// Example by level: [A(5, current story), B(4, other story), C(3)] gives
						// [A, B, C], because B is skipped once the slot is taken.
						if(storyLoc == null || !IsCurrentStory(user.Quests.RaidStoryState, storyLoc))
						{
							storyLoc = loc;
						}
						else
						{
							previousStoryLoc = loc;
						}

						raidLocations.Remove(loc);
						i--;
					}
					else if(loc.StoryInfo != null)
					{
						// A non-current story location is pulled forward only while the front slot
						// is still empty.
						if(storyLoc != null)
							continue;

						storyLoc = loc;
						raidLocations.Remove(loc);
						i--;
					}
				}
			}

			var list = new List<RaidLocation>();

			if(storyLoc != null)
			{
				list.Add(storyLoc);

				if(previousStoryLoc != null)
				{
					list.Add(previousStoryLoc);
				}
			}

			list.AddRange(raidLocations);

			return list;
		}

		private static bool IsCurrentStory(QuestState storyQuestState, RaidLocation raidLocation)
		{
			if(raidLocation.StoryInfo == null || storyQuestState == null)
				return false;
			// This expects at least one completion with a RaidLocation. First throws if there is
			// none.
			var completion = storyQuestState.Completions.First(c => c.RaidLocation != null).RaidLocation;
			return completion.StoryId == raidLocation.StoryInfo.StoryId && completion.StepId == raidLocation.StoryInfo.StepId;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// The countdown is rewritten on every normalized tick while the subscription is
			// active.
			Time.Set(FormatHelper.GetDateTimeString(LocationsHelper.GetTimeLeftToNextday(user), DateFormatModes.Full, false, false, false, false));

			if(!LocationsHelper.CheckRaidLocationExistance(user))
				return;

			Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		public void ClickAddMoreLocations()
		{
			int availableAmount;
			// The user read is disposed before the popup opens. Only the available amount is
			// carried into the description.
			using (var user = AppModel.ReadUser())
			{
				if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
					return;

				availableAmount = BlackMarketItemHelper.GetAvailableAdditionalLocationsAmount(user);
			}

			// The same item id is used both for the popup and for the activation command it runs.
			AppViewModel.Popups.Open(PopupType.UseItemConfirmationPopup, new UseItemConfirmationContext.State
			{
				BlackMarketItemId = (int)BlackMarketItemId.AdditionalRaidLocation5A5D,
				Header = Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-title"),
				Description = string.Format("{0} \n {1}", Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-description"), Localizer.Instance.Localize("forms-blackMarket-additionalRoberyItem-availableAmountInfo",availableAmount)),
				UseItemAction = () => new ActivateBlackMarketItemCmd((int)BlackMarketItemId.AdditionalRaidLocation5A5D).Execute()
			});
		}
	}
}
