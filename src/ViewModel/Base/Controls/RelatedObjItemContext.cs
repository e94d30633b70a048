/*
 * Fills one row of a related-object or required-object list (a building, technology, troop,
 * required player level or required achievement) and opens the matching form when the row is
 * clicked. Each Set overload writes its own subset of the bindable properties, so fields it does
 * not touch keep values from any earlier Set. GroupId sorts rows into 0 for buildings, 1 for
 * technologies, 2 for troops, 3 for a player level and 4 for an achievement. Set(State) also
 * stores the required level, which OpenForm later passes on when a plain building row opens its
 * info form in info mode.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Base.Controls
{
	public class RelatedObjItemContext : SimpleContext, IFakeableContext, ISettableContext<SceneObjectType>, ISettableContext<RelatedObjItemContext.State>
	{
		/// <summary>
		/// Input for Set(State): the requirement to show and whether SeparatorVisibility is turned
		/// on.
		/// </summary>
		public class State
		{
			public RequiredObject RequiredObject;

			public bool ShowSeparator;
		}

		/// <summary>
		/// Level from the last SceneObject requirement. Only OpenForm reads it, passing it to
		/// ShowRequiredBuilding in info mode.
		/// </summary>
		private int _requiredLevel;

		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		public readonly IntProperty TypeId = new IntProperty();

		public readonly IntProperty TroopKindId = new IntProperty();

		public readonly IntProperty TroopIconIndex = new IntProperty();

		public readonly IntProperty GroupId = new IntProperty();

		public readonly StringProperty ObjectTypeName = new StringProperty();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty SimpleName = new StringProperty();

		public readonly StringProperty Level = new StringProperty();

		public readonly IntProperty LevelValue = new IntProperty();

		public readonly BoolProperty Animation = new BoolProperty();

		public readonly BoolProperty ShowAvatar = new BoolProperty();

		public readonly BoolProperty LevelVisibility = new BoolProperty();

		public readonly BoolProperty NameVisibility = new BoolProperty();

		public readonly BoolProperty ButtonVisibility = new BoolProperty();

		public readonly BoolProperty SeparatorVisibility = new BoolProperty();

		public readonly StringProperty GroupBonus = new StringProperty();

		/// <summary>
		/// Shows a required player level with no name, avatar or button. For example, level 5 is
		/// formatted into the localized required-level text.
		/// </summary>
		public void Set(int level)
		{
			GroupId.Set(3);
			LevelVisibility.Set(true);
			ButtonVisibility.Set(false);
			Name.Set(string.Empty);
			SimpleName.Set(string.Empty);
			Level.SetLocalizedValue("controls-requiredPlayerLevel-requiredLevel", level);
			NameVisibility.Set(false);
			ShowAvatar.Set(false);
		}

		public void Set(SceneObjectType type, double bonus)
		{
			// A null type leaves every property unchanged.
			if (type == null)
			{
				return;
			}
			TroopKindId.Set((int)type.TroopsInfo.KindId);
			TroopIconIndex.Set((int)TroopsItemHelper.GetTroopType(type.Id));
			Type.Set(type);
			TypeId.Set(type.Id);
			GroupId.Set(2);
			Name.Set((string)type.Name);
			SimpleName.Set((string)type.Name);
			GroupBonus.Set(bonus);
			NameVisibility.Set(true);
			ShowAvatar.Set(true);
		}

		public void Set(SceneObjectType sceneObjectType)
		{
			// A null type clears identity, names and bonus and hides the level, but leaves
			// ButtonVisibility, NameVisibility and ShowAvatar as they were.
			if (sceneObjectType == null)
			{
				Type.Set(null);
				TypeId.Set(0);
				Name.Set(null);
				SimpleName.Set(null);
				LevelVisibility.Set(false);
				GroupBonus.Set(0);
				return;
			}
			Type.Set(sceneObjectType);
			TypeId.Set(sceneObjectType.Id);
			ButtonVisibility.Set(true);
			// Buildings get a formatted building string and technologies the localized technology
			// template around the name. SimpleName always keeps the bare name.
			if (sceneObjectType.IsBuilding)
			{
				Name.Set(BuildingFormatHelper.GetFormatedBuildingString(sceneObjectType));
			}
			else if (sceneObjectType.IsTechnology)
			{
				Name.SetLocalizedValue("forms-techInfo-technology", sceneObjectType.Name);
			}
			else
			{
				Name.Set((string)sceneObjectType.Name);
			}
			SimpleName.Set((string)sceneObjectType.Name);
			GroupId.Set(GetGroupId(sceneObjectType));
			NameVisibility.Set(true);
			ShowAvatar.Set(true);
		}

		/// <summary>
		/// Null, buildings and anything that is neither a technology nor a troop all map to 0.
		/// Technology is tested first.
		/// </summary>
		public static int GetGroupId(SceneObjectType sot)
		{
			if (sot == null)
			{
				return 0;
			}
			if (sot.IsTechnology)
			{
				return 1;
			}
			if (sot.IsTroop)
			{
				return 2;
			}
			return 0;
		}

		public void Set(State state)
		{
			SeparatorVisibility.Set(state.ShowSeparator);
			// Only SceneObject and Achievement requirements fill the row. Any other requirement
			// type, or an object type id with no static type, sets nothing but the separator.
			switch (state.RequiredObject.RequiredType)
			{
			case RequiredType.SceneObject:
			{
				SceneObjectType objectType = StaticData.GetObjectType(state.RequiredObject.TypeId);
				if (objectType == null)
				{
					break;
				}
				// LevelValue holds a preview level computed by BuildingFormatHelper from the
				// required level, while Level below shows the required level itself.
				LevelValue.Set(BuildingFormatHelper.GetBuildingPreviewLevel(objectType, state.RequiredObject.Level));
				Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
				_requiredLevel = state.RequiredObject.Level;
				Type.Set(objectType);
				TypeId.Set(state.RequiredObject.TypeId);
				ButtonVisibility.Set(true);
				NameVisibility.Set(true);
				LevelVisibility.Set(false);
				ShowAvatar.Set(true);
				SimpleName.Set((string)objectType.Name);
				if (objectType.IsBuilding)
				{
					GroupId.Set(0);
					Name.Set(BuildingFormatHelper.GetFormatedBuildingString(objectType));
					ObjectTypeName.SetLocalizedValue(BuildingFormatHelper.GetBuildingStringKey(objectType), string.Empty);
					// With the localized level word W and required level 5 this yields "(W 5)".
					// The technology branch builds the same text.
					Level.SetWithFormat("({0} {1})", Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-buildingInfo-level"), state.RequiredObject.Level);
				}
				else if (objectType.IsTechnology)
				{
					GroupId.Set(1);
					Name.SetLocalizedValue("forms-techInfo-technology", objectType.Name);
					ObjectTypeName.SetLocalizedValue("forms-techInfo-technology", string.Empty);
					Level.SetWithFormat("({0} {1})", Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-buildingInfo-level"), state.RequiredObject.Level);
				}
				else
				{
					// Objects that are neither buildings, technologies nor troops keep the GroupId
					// from any earlier Set, and their Level is not changed.
					if (objectType.IsTroop)
					{
						GroupId.Set(2);
					}
					Name.Set((string)objectType.Name);
					ObjectTypeName.Set(string.Empty);
				}
				break;
			}
			case RequiredType.Achievement:
				// The achievement row sets only its group, name and name visibility.
				GroupId.Set(4);
				Name.SetLocalizedValue("forms-buildingInfo-requiredAchievement");
				NameVisibility.Set(true);
				break;
			}
		}

		public void SetFake()
		{
			// Sample values for IFakeableContext: a building row with a required level of 5.
			TypeId.Set(1);
			Name.Set("Постройка Рудник");
			Level.SetLocalizedValue("controls-requiredPlayerLevel-requiredLevel", 5);
			LevelVisibility.Set(true);
		}

		public void OnOpenRelated()
		{
			// Info mode: a plain building opens a shortened info form at the stored required
			// level.
			OpenForm(true);
		}

		public void OnOpenRequired()
		{
			// Non-info mode: a plain building opens for the user's existing building of that type,
			// or for a target slot.
			OpenForm(false);
		}

		private void OpenForm(bool infoMode)
		{
			if (Type.Value == null)
			{
				return;
			}
			// Technologies, troops and other non-buildings open the generic object info form in
			// either mode.
			if (!Type.Value.IsBuilding)
			{
				AppViewModel.Forms.OpenObjectInfo(Type.Value);
				return;
			}
			// These buildings have their own forms, opened on their info tab (the command center
			// with a default state), whatever infoMode is.
			switch (Type.Value.Id)
			{
			case BuildingTypeId.BuildingIdBunker:
				AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
				{
					TabToOpen = BunkerContext.Tab.BuildingInfo
				});
				break;
			case BuildingTypeId.BuildingIdIndustrialRadar:
				AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State
				{
					TabToOpen = RadarContext.Tab.BuildingInfo
				});
				break;
			case BuildingTypeId.BuildingIdConsulate:
				AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
				{
					TabToOpen = EmbassyContext.Tab.BuildingInfo
				});
				break;
			case BuildingTypeId.BuildingIdResearchCenter:
				AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State
				{
					ScrollTop = true,
					TabToOpen = ScientificCenterContext.Tab.Info
				});
				break;
			case BuildingTypeId.BuildingIdCommandCenter:
				AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State());
				break;
			default:
				// Type is converted to SceneObjectType for the generic building info form.
				ShowRequiredBuilding((SceneObjectType)Type, infoMode, _requiredLevel);
				break;
			}
		}

		public static void ShowRequiredBuilding(SceneObjectType lockedBuilding, bool infoMode = false, int reqLevel = 0)
		{
			BuildingInfoContext.State contextForBuilding;
			if (!infoMode)
			{
				if (lockedBuilding == null)
				{
					return;
				}
				int? slot;
				UserRef<SceneObject> sceneObjectRef;
				SceneObject sceneObject;
				// The lookups run inside a read scope. The reference and the target slot are
				// captured before it is disposed, and the form is opened afterwards.
				using (UserReadContext user = AppModel.ReadUser())
				{
					sceneObject = user.Sector.GetBuildingWithMaxLevel(lockedBuilding.Id, 0);
					sceneObjectRef = new UserRef<SceneObject>(user, sceneObject);
					slot = user.Sector.GetTargetSlot(lockedBuilding.Id);
				}
				// If the user has no such building, the form opens for the type and the slot from
				// GetTargetSlot. Otherwise it opens for the building returned by
				// GetBuildingWithMaxLevel.
				contextForBuilding = sceneObject == null ? new BuildingInfoContext.State(lockedBuilding, slot) : new BuildingInfoContext.State(sceneObjectRef);
			}
			else
			{
				// Info mode skips the null check and the user lookup, building a shortened state
				// for the type at reqLevel.
				contextForBuilding = new BuildingInfoContext.State(lockedBuilding, BuildingInfoTabContext.Mode.Shortened, reqLevel);
			}
			AppViewModel.Forms.Open(FormType.BuildingInfoForm, contextForBuilding);
		}
	}
}
