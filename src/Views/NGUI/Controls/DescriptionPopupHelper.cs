/*
 * Click handler that shows a short description popup next to Widget for the bound item. Bind
 * resolves the context from the "#0" path. Each OnClick first runs ConfigureParameters, which
 * turns the context into _description, _canClick and _indexProperty according to Popup. OpenPopup
 * then calls the popup class that matches Popup, passing PopupLifeTime and a camera offset. Trophy
 * descriptions come from the integer-keyed localization tables below, picked by the trophy type.
 * Destroying the component closes the popup kind it opens.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base;
using UnityEngine;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Popups;

namespace Assets.Views.NGUI.Controls
{
	public class DescriptionPopupHelper : BaseBinding
	{
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	    public enum Alignes
	    {
	        Top,
	        Bottom,
			Left,
			Right
	    }

        public enum DescriptionPopupType
        {
	        TrophyItemDescription,
			ChestReward,
			RankPermissionsItem,
			SimpleTooltip,
			Bluelight,
			UnlockDaily,
			GiftToolTip,
        }

		/// <summary>
		/// Keyed by the context's RatingType value. A value not listed, as with any table here,
		/// gives an empty description, and the trophy then cannot be clicked.
		/// </summary>
		private static readonly Dictionary<int, string> RaitingLocalizationKeys = new Dictionary<int, string>
		{
			{ 0, "trophyItems-description-ratingPointsAttacker" },
			{ 1, "trophyItems-description-ratingPointsDefender" },
			{ 3, "trophyItems-description-ratingPointsRaids" },
			{ 2, "trophyItems-description-ratingPointsRobber" },
        };

        /// <summary>
        /// Keyed by the context's ResourceType value. Values 5 and 7 to 10 have no entry.
        /// </summary>
        private static readonly Dictionary<int, string> ResourceLocalizationKeys = new Dictionary<int, string>
		{
			{ 0, "trophyItems-description-resources-money" },
			{ 1, "trophyItems-description-resources-uranium" }, 
			{ 2, "trophyItems-description-resources-titanite" }, 
			{ 4, "trophyItems-description-resources-biochips" },
            { 3, "trophyItems-description-resources-goldMoney" },
            { 6, "trophyItems-description-resources-blackCrystals" }, 
            { 11, "trophyItems-description-resources-constructionItems" }, 
		};

        /// <summary>
        /// Keyed by the numeric trophy type itself. Entries 12 and 13 share the same key.
        /// </summary>
        private static readonly Dictionary<int, string> RegularLocalizationKeys = new Dictionary<int, string>
		{
			{ 18, "trophyItems-description-gemChest" },
			{ 20, "trophyItems-description-slotKey" },
			{ 19, "trophyItems-description-gemRemoval" },
			{ 4, "trophyItems-description-timeBoost" }, 
			{ 5, "trophyItems-description-skillPoints" }, 
			{ 7, "trophyItems-description-worker" }, 
			{ 1, "trophyItems-description-experience" }, 
			{ 8, "trophyItems-description-globalQuestBonus" }, 
			{ 9, "trophyItems-description-pvpPoints" }, 
			{ 11, "trophyItems-description-vipActivator" }, 
			{ 13, "trophyItems-description-vipPoints" }, 
			{ 12, "trophyItems-description-vipPoints" },
			{ 14, "trophyItems-description-constructionBlocks" },
			{ 15, "trophyItems-description-robberies" },
			{ 16, "trophyItems-description-troopsBoost" },
			{ 6, "trophyItems-description-antigen" },
			{ 24, "trophyItems-description-inventoryItem" },
			{ 25, "trophyItems-description-inventoryChest" },
			{ 26, "trophyItems-description-inventoryKey" },
			{ 27, "trophyItems-description-discardSkill" },
			{ 29, "trophyItems-description-temporalWorker" },
			{ 32, "trophyItems-description-cancelUnit" },
			{ 33, "trophyItems-description-autoMoveTroopsBunker" },
			{ 34, "trophyItems-description-extraRaidLocationItem" },
		};

		/// <summary>
		/// Keyed by ResourceBoostType. Values 3 and 4 both map to the all-resources text.
		/// </summary>
		private static readonly Dictionary<int, string> ResourcesBoostLocalizationKeys = new Dictionary<int, string>
		{
			{ 0, "trophyItems-description-resourceBoost-uranium" },
			{ 1, "trophyItems-description-resourceBoost-titanite" },
			{ 2, "trophyItems-description-resourceBoost-money" },
			{ 3, "trophyItems-description-resourceBoost-allRes" },
			{ 4, "trophyItems-description-resourceBoost-allRes" },
		};

		/// <summary>
		/// Keyed by UpgradePackTypeId cast to int.
		/// </summary>
		private static readonly Dictionary<int, string> UpgradePackLocalizationKeys = new Dictionary<int, string>
		{
			{ 0, "trophyItems-upgradePack-buildings" },
			{ 1, "trophyItems-upgradePack-negotiation1" },
			{ 2, "trophyItems-upgradePack-negotiation2" },
		};

		/// <summary>
		/// Keyed by the UpdateSectorType of the context's current parameters. Value 0 has no entry.
		/// </summary>
		private static readonly Dictionary<int, string> UpdateSectorLocalizationKeys = new Dictionary<int, string>
		{
			{ 1, "trophyItems-description-renameSectorItem" },
			{ 2, "trophyItems-description-changeAvatarItem" },
			{ 3, "trophyItems-description-selectCharacterItem" },
		};

		private static readonly Dictionary<int, string> SectorTeleportLocalizationKeys = new Dictionary<int, string>
		{
			{ 0, "trophyItems-description-randomSectorTeleport" },
			{ 1, "trophyItems-description-directedSectorTeleport" },
		};

		/// <summary>
		/// Used twice: for trophies keyed by IconIndex, and for UnlockDaily keyed by the
		/// IndexProperty value.
		/// </summary>
		private static readonly Dictionary<int, string> ResetDailyLocalizationKeys = new Dictionary<int, string>
		{
			{ 1, "trophyItems-description-resetDailyIndividual" },
			{ 2, "trophyItems-description-resetDailyAlliance" },
			{ 3, "trophyItems-description-resetDailyVip" },
		};

		/// <summary>
		/// Anchor passed to every popup. For ChestReward and GiftToolTip its local x position is
		/// passed as well. Bind throws if this field is unassigned.
		/// </summary>
		public UIWidget Widget;
		/// <summary>
		/// Read only for ChestReward, Bluelight and UnlockDaily. It is resolved again on every
		/// click.
		/// </summary>
		public BindingPath IndexProperty;

		public float PopupLifeTime = 5f;

		public Alignes Aligne;
		public DescriptionPopupType Popup;

		/// <summary>
		/// For SimpleTooltip this is the key to localize. For UnlockDaily it is overwritten by the
		/// lookup's out parameter, so a missed lookup sets it to null.
		/// </summary>
		public string LocalizeKey;

		/// <summary>
		/// Neither field is cleared before ConfigureParameters runs, so a click whose case assigns
		/// nothing keeps the values from the previous click. _canClick starts false, so no popup
		/// opens until a case sets it.
		/// </summary>
		private string _description;
		private bool _canClick;

		private IContext _context;
		private Property<int> _indexProperty;

		private CameraScrollController _scrollController;

		/// <summary>
		/// Resolves the context this helper reads, registered together with IndexProperty in
		/// RegisterPaths.
		/// </summary>
		private BindingPath _path = new BindingPath("#0");

		/// <summary>
		/// Caches the first CameraScrollController found among the parents. While none exists the
		/// field stays null and the search repeats on each access.
		/// </summary>
		private CameraScrollController ScrollController
		{
			get { return _scrollController ?? (_scrollController = GetComponentInParent<CameraScrollController>()); }
		}

        protected override void RegisterPaths()
        {
            RegisterPath(ref _path);
            RegisterPath(ref IndexProperty);
        }

		/// <summary>
		/// The resolved context is stored only after the inner-context lookup succeeds. A missing
		/// inner context is logged and leaves _context unchanged.
		/// </summary>
		protected override void Bind()
        {
            IContext ctx = GetContext(_path);
			if (ctx == null)
				return;

			// A path with masters points inside the found context, so the context has to be
			// narrowed before use.
			if (_path.HasMasters)
				ctx = ContextHelper.FindInnerContext(ctx, _path, this);

			if (ctx == null)
			{
				Log.Error("Inner context is null", null, this);
				return;
			}

			if (Widget == null)
				throw new System.Exception("Cant find UIWidget");

			_context = ctx;
		}

		/// <summary>
		/// After Unbind, ConfigureParameters returns early and no longer refreshes the description.
		/// </summary>
		protected override void Unbind()
		{
			base.Unbind();
			_context = null;
		}

		protected override void OnDestroyed()
		{
			base.OnDestroyed();
		    ClosePopup();
		}

		/// <summary>
		/// Recomputes the parameters on every click, so the text follows the current context
		/// values. When no index property is found, index 0 is passed.
		/// </summary>
		protected void OnClick()
		{
			ConfigureParameters();
            if (!_canClick)
                return;

			int index = _indexProperty != null ? _indexProperty.Value : 0;
			OpenPopup(index);
		}

        private void ConfigureParameters()
        {
            if (_context == null)
                return;

            // ChestReward, Bluelight and GiftToolTip are always clickable. The text-based cases
            // are clickable only when they produce a non-empty text. TrophyItemDescription and
            // RankPermissionsItem throw if the context is not of the expected type.
            switch (Popup)
			{
				case DescriptionPopupType.TrophyItemDescription:
					_description = GetTrophyItemDescription(_context as TrophyItemRegularContext);
					_canClick = !string.IsNullOrEmpty(_description);
					break;
				case DescriptionPopupType.ChestReward:
				case DescriptionPopupType.Bluelight:
					_canClick = true;
					_indexProperty = FindProperty<int>(IndexProperty);
					break;
				case DescriptionPopupType.RankPermissionsItem:
					_description = GetRankPermissionsItemtDescription(_context as RankPermissionsItemContext);
					_canClick = !string.IsNullOrEmpty(_description);
					break;
				case DescriptionPopupType.SimpleTooltip:
					_canClick = !string.IsNullOrEmpty(LocalizeKey);
					_description = !_canClick ? string.Empty : Localizer.Instance.Localize(LocalizeKey);
					break;
				case DescriptionPopupType.UnlockDaily:
					_indexProperty = FindProperty<int>(IndexProperty);
					// Example: an index value of 2 selects the resetDailyAlliance key, which is
					// then localized. An index with no entry leaves _description and _canClick as
					// they were.
					if (_indexProperty != null && ResetDailyLocalizationKeys.TryGetValue(_indexProperty.Value, out LocalizeKey))
					{
						_description = Localizer.Instance.Localize(LocalizeKey);
						_canClick = true;
					}
					break;
				case DescriptionPopupType.GiftToolTip:
					_canClick = true;
					break;
			}
		}

		private void OpenPopup(int index)
		{
		    switch (Popup)
			{
				case DescriptionPopupType.ChestReward:
					ChestRewardPopup.TryOpen(PopupLifeTime, Widget, (int)Widget.transform.localPosition.x, index, GetCameraOffset());
					break;
				case DescriptionPopupType.Bluelight:
					// The popup gets 12000 plus the index, for example 12003 for index 3.
					BluelightChestRewardPopup.TryOpen(Widget, 12000 + index, PopupLifeTime);
					break;
				case DescriptionPopupType.TrophyItemDescription:
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					ItemDescriptionPopup.OpenItemDescriptionPopup(Widget, _description, Aligne, PopupLifeTime, GetCameraOffset());
					break;
				case DescriptionPopupType.GiftToolTip:
					// GiftToolTip is clickable without a type check, so the context type is
					// checked here. A context of another type is logged and no popup opens.
					var gift = _context as GiftItemContext;
					if (gift == null)
					{
						Log.Error("Context must be derived from GiftItemContext.");
						return;
					}
					GiftRewardToolTipPopup.TryOpen(PopupLifeTime, Widget, (int)Widget.transform.localPosition.x, gift.State, GetCameraOffset());
					break;
			}
		}

		/// <summary>
		/// The close calls are static and selected by Popup alone. Destroying this component closes
		/// whichever popup of that kind is open.
		/// </summary>
		private void ClosePopup()
		{
			switch (Popup)
			{
				case DescriptionPopupType.ChestReward:
					ChestRewardPopup.TryClose();
					break;
				case DescriptionPopupType.Bluelight:
					BluelightChestRewardPopup.TryClose();
					break;
				case DescriptionPopupType.TrophyItemDescription:
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					ItemDescriptionPopup.TryClose();
					break;
                case DescriptionPopupType.GiftToolTip:
                    GiftRewardToolTipPopup.TryClose();
                    break;
			}
		}

		/// <summary>
		/// Returns zero when there is no scroll controller, camera or widget resizer, or when the
		/// resizer is inaccessible. Otherwise it returns the vector from the camera to the crop
		/// rect's centre, using the world centre for a UIWidget and the transform position
		/// otherwise, with z dropped. Example: centre (2, 1, 0) and camera (0.5, 1, -10) give (1.5,
		/// 0).
		/// </summary>
		private Vector2 GetCameraOffset()
        {
			if (!ScrollController || !ScrollController.Camera || !ScrollController.WidgetResizer || ScrollController.WidgetResizer.IsInaccessible)
				return Vector2.zero;

			var widget = ScrollController.WidgetResizer.CropRect as UIWidget;
			Vector3 popupPosition = widget != null ? widget.worldCenter : ScrollController.WidgetResizer.CropRect.transform.position;
			return popupPosition - ScrollController.Camera.transform.position;
		}

		private static string GetRankPermissionsItemtDescription(RankPermissionsItemContext context)
        {
			if(context == null)
				throw new System.Exception("Cant find RankPermissionsItemContext");
            // The rank id text is lowercased into the key, so a RankId printing as "Xy" gives
            // "ranks-xy".
            return Localizer.Instance.Localize(string.Format("ranks-{0}", context.RankId.ToString().ToLower()));
        }

		/// <summary>
		/// Most trophy types only pick a table and a key, and a single lookup at the end localizes
		/// the result. IncreasePowerItem, TournamentPoints and ConsumptionReduce return their text
		/// directly. A type with no case falls through to the empty string.
		/// </summary>
		private static string GetTrophyItemDescription(TrophyItemRegularContext context)
		{
			if (context == null)
				throw new System.Exception("Cant find TrophyItemContext");

			Dictionary<int, string> dictionary = null;
			int key = -1;
			string result;

			var type = (Types) context.TrophyType.Value;

			switch (type)
			{
				case Types.IncreasePowerItem:
					// Icon indices 0 to 2 give the attack text and 3 to 5 the defence text. Any
					// other index returns an empty string without localizing.
					switch (context.IconIndex.Value)
					{
						case 0:
						case 1:
						case 2:
							result = "trophyItems-description-increasePowerItem-attack";
							break;
						case 3:
						case 4:
						case 5:
							result = "trophyItems-description-increasePowerItem-deffence";
							break;
						default:
							return string.Empty;
					}
					return Localizer.Instance.Localize(result);
				case Types.TournamentPoints:
					// The user model is read inside a using scope, which disposes the read
					// context. With no matching tournament the case breaks with no table, so the
					// result is empty.
					using (var readContext = AppModel.ReadUserOrUseCurrent())
					{
						var tournament = TournamentHelper.GetTournament(readContext, (Model.Base.Gameplay.Quests.Data.TournamentStatsType)context.TournamentTypeId.Value);
						if (tournament != null)
							return GlobalEventsHelper.GetBonusDescription(readContext, tournament);
					}
					break;
				case Types.SectorTeleport:
					if (context.SectorTeleportTypeId != null)
					{
						dictionary = SectorTeleportLocalizationKeys;
						key = context.SectorTeleportTypeId.Value;
					}
				    break;
                case Types.Rating:
				    dictionary = RaitingLocalizationKeys;
                    key = context.RatingType.Value;
					break;
                case Types.Resources:
					dictionary = ResourceLocalizationKeys;
					key = context.ResourceType.Value;
                    break;
				case Types.UpgradePack:
					dictionary = UpgradePackLocalizationKeys;
					key = (int)context.UpgradePackTypeId;
					break;
				case Types.SectorUpgradeItem:
					dictionary = UpdateSectorLocalizationKeys;
					key = (int)context.GetCurrentParams().UpdateSectorType;
					break;
				case Types.ResetDaily:
					dictionary = ResetDailyLocalizationKeys;
					key = context.IconIndex.Value;
					break;
				case Types.ResourceBoost:
					dictionary = ResourcesBoostLocalizationKeys;
					key = context.ResourceBoostType.Value;
					break;
				case Types.ConsumptionReduce:
					// Duration and Value are passed as format arguments to the localized string.
					return Localizer.Instance.Localize("trophyItems-description-consumptionReduce_2", context.Duration.Value, context.Value.Value);

                case Types.Experience:
				case Types.TimeBoost:
				case Types.SkillPoints:
				case Types.Antigen:
				case Types.Worker:
				case Types.GlobalQuestBonus:
				case Types.PvpPoints:
				case Types.VipActivator:
				case Types.VipPointsItem:
				case Types.VipPoints:
				case Types.ConstructionBlocks:
				case Types.Robberies:
				case Types.TroopsBoost:
				case Types.GemChest:
				case Types.GemRemoval:
				case Types.GemSlotKey:
				case Types.InventoryItem:
				case Types.InventoryChest:
				case Types.InventoryKey:
				case Types.DiscardSkill:
				case Types.TemporalWorker:
				case Types.CancelUnitItem:
				case Types.AutoMoveTroopsBunkerItem:
				case Types.AdditionalRaidLocationsItem:
					if (context.TrophyType != null)
					{
						dictionary = RegularLocalizationKeys;
						// The key is the trophy type value itself, so RegularLocalizationKeys is
						// indexed by the same numbers as Types.
						key = context.TrophyType.Value;
					}
                    break;
			}

			// A missing table or a key with no entry yields an empty string. ConfigureParameters
			// treats that as not clickable.
			return dictionary != null && dictionary.TryGetValue(key, out result) ? Localizer.Instance.Localize(result) : string.Empty;
		}
	}
}
