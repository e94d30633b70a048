/*
 * Turns a bound view-model context into text for a tap-to-show popup, and opens that popup when
 * the widget is clicked. Bind resolves the context from the registered path. Depending on the
 * Popup mode, it then either precomputes the description string and the _canClick flag or, for
 * chest rewards, looks up an index property. OnClick reads only that cached state, so the text
 * shown reflects the context as it was at the last Bind. Both popup calls get a camera offset from
 * GetCameraOffset, which falls back to zero outside a scroll controller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class DescriptionPopupHelper : NguiBaseBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Fields (public)

        /// <summary>
        /// Passed unchanged to whichever popup OnClick opens.
        /// </summary>
        public float PopupLifeTime = 5.0F;
        public UIWidget Widget;
        /// <summary>
        /// Selects both how Bind builds its state and which popup OnClick opens.
        /// </summary>
        public DescriptionPopupType Popup;
        /// <summary>
        /// Read only in ChestReward mode, where it supplies the reward index; it is registered
        /// alongside _path in RegisterPaths.
        /// </summary>
        public BindingPath IndexProperty;
        /// <summary>
        /// Forwarded to ItemDescriptionPopup in every mode except ChestReward.
        /// </summary>
        public Alignes Aligne;
        /// <summary>
        /// Used only in SimpleTooltip mode; a null or empty key leaves the widget unclickable.
        /// </summary>
        public string LocalizeKey;

        #endregion

        #region Fields (private)

        /// <summary>
        /// Default path to the bound context; Bind narrows it to an inner context when the path has
        /// masters.
        /// </summary>
        private BindingPath _path = new BindingPath("#0");
        private string _description;
        /// <summary>
        /// Set by Bind; OnClick does nothing while it is false.
        /// </summary>
        private bool _canClick;
        private CameraScrollController _scrollController;
        private Property<int> _indexProperty;
        /// <summary>
        /// Maps rating type ids to localisation keys for rating trophies. The keys are the enum
        /// values cast to int, which is how GetTrophyItemDescription looks them up; an unlisted id
        /// yields a null key and so an empty description.
        /// </summary>
        private readonly Dictionary<int, string> _raitingKeys = new Dictionary<int, string>
        {
            { (int)RatingTypes.AttackerRating, "trophyItems-description-ratingPointsAttacker" },
            { (int)RatingTypes.DefenderRating, "trophyItems-description-ratingPointsDefender" },
            { (int)RatingTypes.RaiderRating, "trophyItems-description-ratingPointsRaids" },
            { (int)RatingTypes.RobberRating, "trophyItems-description-ratingPointsRobber" }
        };

        /// <summary>
        /// Same scheme for resource trophies; resource types not listed here produce no
        /// description.
        /// </summary>
        private readonly Dictionary<int, string> _resourceKeys = new Dictionary<int, string>
        {
            { (int)ResourceTypeId.Money, "trophyItems-description-resources-money" },
            { (int)ResourceTypeId.Uranium, "trophyItems-description-resources-uranium" },
            { (int)ResourceTypeId.Titanite, "trophyItems-description-resources-titanite" },
            { (int)ResourceTypeId.Biochips, "trophyItems-description-resources-biochips" },
            { (int)ResourceTypeId.GoldMoney, "trophyItems-description-resources-goldMoney" },
            { (int)ResourceTypeId.BlackCrystals, "trophyItems-description-resources-blackCrystals" },
        };

        #endregion

        #region Properties (private)

        private CameraScrollController ScrollController
        {
            // Searches the parents until a controller is found. A null result is not cached, so
            // the search repeats on every access while no controller exists.
            get { return _scrollController ?? (_scrollController = GetComponentInParent<CameraScrollController>()); }
        }

        #endregion

        protected override void RegisterPaths()
        {
            // Both paths are registered here so that Bind can resolve them through GetContext and
            // FindProperty.
            RegisterPath(ref _path);
            RegisterPath(ref IndexProperty);
        }

        protected override void Bind()
        {
            var context = GetContext(_path);
            if (context == null)
            {
                return;
            }

            // A path with masters points into a nested context, which FindInnerContext resolves
            // from the outer one.
            if (_path.HasMasters)
            {
                context = ContextHelper.FindInnerContext(context, _path, this);
            }

            if (context == null)
            {
                Log.Error("Inner context is null", null, this);
                return;
            }

            // Every popup is anchored to Widget, so a missing widget throws instead of being
            // skipped.
            if (Widget == null)
            {
                throw new Exception("Cant find UIWidget");
            }

            switch (Popup)
            {
                case DescriptionPopupType.TrophyItemDescription:
                    // A context of another type becomes null through the as cast, which makes the
                    // helper throw.
                    _description = GetTrophyItemDescription(context as TrophyItemRegularContext);
                    _canClick = _description != string.Empty;
                    break;
                case DescriptionPopupType.ChestReward:
                    // Chest rewards carry no text here, so they are always clickable; the index
                    // value itself is read at click time.
                    _canClick = true;
                    _indexProperty = FindProperty<int>(IndexProperty);
                    break;
                case DescriptionPopupType.RankPermissionsItem:
                    _description = GetRankPermissionsItemtDescription(context as RankPermissionsItemContext);
                    _canClick = !string.IsNullOrEmpty(_description);
                    break;
                case DescriptionPopupType.SimpleTooltip:
                    _canClick = !string.IsNullOrEmpty(LocalizeKey);
                    // The localised text is computed once here, so later changes to LocalizeKey
                    // take effect only after the next Bind.
                    _description = _canClick ? Localizer.Instance.Localize(LocalizeKey) : string.Empty;
                    break;
            }
        }

        protected void OnClick()
        {
            if (!_canClick)
            {
                return;
            }

            switch (Popup)
            {
                case DescriptionPopupType.ChestReward:
                    // If the index property was not found, reward 0 is shown. The widget's local x
                    // position is truncated to int before it is passed on.
                    var index = _indexProperty == null ? 0 : _indexProperty.Value;
                    ChestRewardPopup.TryOpen(PopupLifeTime, Widget, (int)Widget.transform.localPosition.x, index, GetCameraOffset());
                    break;
                case DescriptionPopupType.TrophyItemDescription:
                case DescriptionPopupType.RankPermissionsItem:
                case DescriptionPopupType.SimpleTooltip:
                    // These three modes share one popup and differ only in how Bind built
                    // _description.
                    ItemDescriptionPopup.OpenItemDescriptionPopup(Widget, _description, Aligne, PopupLifeTime, GetCameraOffset());
                    break;
            }
        }


        private Vector2 GetCameraOffset()
        {
            // Any missing piece, or an inaccessible resizer, means there is no scroll offset to
            // correct for.
            if (ScrollController == null || ScrollController.Camera == null || ScrollController.WidgetResizer == null || ScrollController.WidgetResizer.IsInaccessible)
            {
                return Vector2.zero;
            }

            // World-space offset from the camera to the crop rectangle; converting the Vector3
            // difference to Vector2 drops z.
            return ScrollController.WidgetResizer.CropRect.transform.position - ScrollController.Camera.transform.position;
        }

        #region Helpers

        private static string GetRankPermissionsItemtDescription(RankPermissionsItemContext context)
        {
            if (context == null)
            {
                throw new Exception("Cant find RankPermissionsItemContext");
            }
            // The key is the RankId's text in lower case, so a value that prints as Abc looks up
            // ranks-abc.
            return Localizer.Instance.Localize(string.Format("ranks-{0}", context.RankId.ToString().ToLower()));
        }

        /// <summary>
        /// Picks a localisation key from the trophy type and its sub-type fields, then localises
        /// it. A type or sub-type without a mapping leaves the key empty, and the result is then
        /// string.Empty. Tournament points are the one case that returns text directly, without a
        /// key.
        /// </summary>
        private string GetTrophyItemDescription(TrophyItemRegularContext context)
        {
            if (context == null)
            {
                throw new Exception("Cant find TrophyItemContext");
            }

            var localizeKey = string.Empty;

            switch ((Types)context.TrophyType.Value)
            {
                case Types.Rating:
                    var ratingType = (RatingTypes)context.RatingType.Value;
                    // For unknown ids TryGetValue writes null, which the final IsNullOrEmpty check
                    // turns into an empty result.
                    _raitingKeys.TryGetValue((int)ratingType, out localizeKey);
                    break;
                case Types.Resources:
                    var resourceType = (ResourceTypeId)context.ResourceType.Value;
                    _resourceKeys.TryGetValue((int)resourceType, out localizeKey);
                    break;
                case Types.GemChest:
                    localizeKey = "trophyItems-description-gemChest";
                    break;
                case Types.GemSlotKey:
                    localizeKey = "trophyItems-description-slotKey";
                    break;
                case Types.GemRemoval:
                    localizeKey = "trophyItems-description-gemRemoval";
                    break;
                case Types.TimeBoost:
                    localizeKey = "trophyItems-description-timeBoost";
                    break;
                case Types.SkillPoints:
                    localizeKey = "trophyItems-description-skillPoints";
                    break;
                case Types.Worker:
                    localizeKey = "trophyItems-description-worker";
                    break;
                case Types.Experience:
                    localizeKey = "trophyItems-description-experience";
                    break;
                case Types.ResourceBoost:
                    localizeKey = "trophyItems-description-resourceBoost";
                    break;
                case Types.GlobalQuestBonus:
                    localizeKey = "trophyItems-description-globalQuestBonus";
                    break;
                case Types.PvpPoints:
                    localizeKey = "trophyItems-description-pvpPoints";
                    break;
                case Types.VipActivator:
                    localizeKey = "trophyItems-description-vipActivator";
                    break;
                case Types.VipPointsItem:
                case Types.VipPoints:
                    localizeKey = "trophyItems-description-vipPoints";
                    break;
                case Types.ConstructionBlocks:
                    localizeKey = "trophyItems-description-constructionBlocks";
                    break;
                case Types.Robberies:
                    localizeKey = "trophyItems-description-robberies";
                    break;
                case Types.TroopsBoost:
                    localizeKey = "trophyItems-description-troopsBoost";
                    break;
                case Types.Antigen:
                    localizeKey = "trophyItems-description-antigen";
                    break;
                case Types.SectorTeleport:
                    // Only teleport type ids 0 and 1 have texts; a null id or any other value
                    // gives no description.
                    if (context.SectorTeleportTypeId != null)
                    {
                        switch (context.SectorTeleportTypeId.Value)
                        {
                            case 0:
                                localizeKey = "trophyItems-description-randomSectorTeleport";
                                break;
                            case 1:
                                localizeKey = "trophyItems-description-directedSectorTeleport";
                                break;
                        }
                    }
                    break;
                case Types.TournamentPoints:
                    // The model is disposed when the block ends, including on the early return
                    // with the bonus description.
                    using (var model = AppModel.ReadUserOrUseCurrent())
                    {
                        var tournament = TournamentHelper.GetTournament(model, (TournamentStatsType)context.TournamentTypeId.Value);

                        // When no tournament is found, the case falls through to the empty-key
                        // result.
                        if (tournament != null)
                            return GlobalEventsHelper.GetBonusDescription(model, tournament);
                    }
                    break;
                case Types.InventoryItem:
                    localizeKey = "trophyItems-description-inventoryItem";
                    break;
                case Types.InventoryChest:
                    localizeKey = "trophyItems-description-inventoryChest";
                    break;
                case Types.InventoryKey:
                    localizeKey = "trophyItems-description-inventoryKey";
                    break;
                case Types.UpgradePack:
                    // The out parameter always assigns a key, which is empty for upgrade types
                    // other than the three handled.
                    GetUpgradePackKey(context.UpgradePackTypeId, out localizeKey);
                    break;
                case Types.DiscardSkill:
                    localizeKey = "trophyItems-description-discardSkill";
                    break;
                case Types.SectorUpgradeItem:
                    // Only rename, avatar and character selection have texts; other sector update
                    // types leave the key empty.
                    var parameters = context.GetCurrentParams();
                    switch (parameters.UpdateSectorType)
                    {
                        case UpdateSectorType.Rename:
                            localizeKey = "trophyItems-description-renameSectorItem";
                            break;
                        case UpdateSectorType.SetAvatar:
                            localizeKey = "trophyItems-description-changeAvatarItem";
                            break;
                        case UpdateSectorType.SelectCharacter:
                            localizeKey = "trophyItems-description-selectCharacterItem";
                            break;
                    }
                    break;
                case Types.TemporalWorker:
                    localizeKey = "trophyItems-description-temporalWorker";
                    break;
            }
            // Localizer is called only for a non-empty key.
            return string.IsNullOrEmpty(localizeKey) ? string.Empty : Localizer.Instance.Localize(localizeKey);
        }

        /// <summary>
        /// Maps an upgrade type id to its pack key; the default branch makes sure the out value is
        /// set for any id.
        /// </summary>
        private static void GetUpgradePackKey(int typeId, out string key)
        {
            switch (typeId)
            {
                case (int)UpgradeTypeId.Building:
                    key = "trophyItems-upgradePack-buildings";
                    break;
                case (int)UpgradeTypeId.Technology1:
                    key = "trophyItems-upgradePack-negotiation1";
                    break;
                case (int)UpgradeTypeId.Technology2:
                    key = "trophyItems-upgradePack-negotiation2";
                    break;
                default:
                    key = string.Empty;
                    break;
            }
        }

        #endregion


        #region Enums

        public enum DescriptionPopupType
        {
            TrophyItemDescription,
            ChestReward,
            RankPermissionsItem,
            SimpleTooltip
        }

        public enum Alignes
        {
            Top,
            Bottom,
            Left,
            Right
        }

        #endregion
    }
}
