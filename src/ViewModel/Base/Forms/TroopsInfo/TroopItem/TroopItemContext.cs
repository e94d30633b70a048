/*
 * Holds the bindable state for one troop row in a troops list. Set copies a Params snapshot into
 * observable properties (kind, category, name, count strings, loss ratios) and, unless the row is
 * info-only, configures the embedded SendTroop selector with the total count as its maximum.
 * SetStrategyInfo and OnOpenUnitInfo depend on SceneObjType, so they are meant to run after a
 * successful Set. CheckBunkerMark and CheckKindIdType let callers test the row against bunker and
 * kind filters. OnOpenUnitInfo opens either a building info form or a unit info form, depending on
 * the troop type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class TroopItemContext : SimpleContext
    {
        /*** Public Properties ***/
        public int Id               { get; private set; }

        /*** Public Events ***/
        public event Action<SceneObjectType> OnOpen;

        /*** Public Fields ***/
        public Params TroopParams;

        public readonly StrategyTroopItemContext StrategyTroop  = new StrategyTroopItemContext();
        public readonly SendTroopItem            SendTroop      = new SendTroopItem();

        public readonly BoolProperty        IsSupportGroupMember    = new BoolProperty();
        public readonly IntProperty         ColorIndex              = new IntProperty();
        public readonly IntProperty         TroopTypeIndex          = new IntProperty();
        public readonly IntProperty         AliveTroopsIndex        = new IntProperty();
        public readonly IntProperty         TroopCategoryId         = new IntProperty();
        public readonly Property<SceneObjectType> UnitType          = new Property<SceneObjectType>();
        public readonly StringProperty      Name                    = new StringProperty();
        public readonly StringProperty      CountAndAlive           = new StringProperty();
        public readonly StringProperty      Losses                  = new StringProperty();
        public readonly StringProperty      CountAndLooses          = new StringProperty();
        public readonly FloatProperty       CountLoosesRation       = new FloatProperty();
        public readonly FloatProperty       AliveLoosesRation       = new FloatProperty();
        public readonly BoolProperty        ShowLoses               = new BoolProperty();
        public readonly IntProperty         KindId                  = new IntProperty();

        /*** Private Fields ***/
        private TroopsOwnerType _troopsOwnerType;

        public SceneObjectType SceneObjType { get; private set; }

        /*** Public Methods ***/
        public void Set(UserReadContext user, Params data)
        {
            // Without a scene object type the call is ignored, so every property keeps its earlier
            // values, including SceneObjType from any previous Set.
            if (data.Sot == null) return;

            // ColorIndex and KindId both receive the troop kind id, so row colour follows kind.
            ColorIndex.Set((int)data.Sot.TroopsInfo.KindId);

            TroopParams         = data;
            _troopsOwnerType    = data.TroopsOwnerType;
            SceneObjType        = data.Sot;
            Id                  = SceneObjType.Id;
            TroopTypeIndex.Set((int)data.TroopType);
            // The category comes from the helper keyed by the type id, independently of the
            // TroopType passed in Params.
            TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(data.Sot.Id));
            Name.Set(SceneObjType.Name);
            SetCountAndLooses(data.Count, data.UsageType);
            SetTexture(SceneObjType);
            KindId.Set((int)SceneObjType.TroopsInfo.KindId);

            // Info rows are read-only, so SendTroop is not configured for them.
            if (data.UsageType == TroopsUsageType.Info) return;

            // An unknown total count gives the selector a maximum of 0.
            var maxCount    = data.Count.TotalCount ?? 0;
            var isForbidden = data.MutationType == TroopMutationType.Forbidden;
            SendTroop.Set(user, data.Sot, maxCount, isForbidden, data.IsRefresh, data.TroopsOwnerType);
        }

        public void SetStrategyInfo(UserReadContext user, TroopsCount strategyCount, Dictionary<int, long> supportGroup)
        {
            // Before Set has assigned a scene object type there is nothing to attach strategy data
            // to.
            if (SceneObjType == null) return;
            StrategyTroop.Set(user, SceneObjType, strategyCount, supportGroup);
        }

        /// <summary>
        /// Only MarkAsBunkerTroops sets this, and nothing here clears it, so a reused context keeps
        /// the mark.
        /// </summary>
        public bool MarkedAsBunker { get; private set; }

        public struct Params
        {
            public SceneObjectType          Sot;
            public TroopsCount              Count;
            public TroopsOwnerType          TroopsOwnerType;
            public TroopMutationType        MutationType;
            public double                   MaxAntigen;
            public TroopsItemHelper.TroopType TroopType;
            public TroopsUsageType          UsageType;
            public bool                     IsRefresh;
        }

        /*** Private Methods ***/
        private void SetCountAndLooses(TroopsCount count, TroopsUsageType usageType)
        {
            // Both strings start empty, so Selectable rows show no alive string and any other
            // usage type clears both.
            var countString     = string.Empty;
            var aliveString     = string.Empty;

            switch (usageType)
            {
                case TroopsUsageType.Info:
                    countString = TroopsItemHelper.GetCountString(count);
                    aliveString = TroopsItemHelper.GetAliveCountString(count);

                    // The loss badge shows only when losses are known and above zero.
                    ShowLoses.Set(count.LooseCount != null && count.LooseCount.Value > 0);
                    // An unknown loss count is displayed as "??".
                    Losses.Set(count.LooseCount == null ? "??" : count.LooseCount.Value.ToString(CultureInfo.InvariantCulture));

                    // Ratios need both counts. Example: total 40, losses 12 gives a loss ratio of
                    // 0.3 and an alive ratio of 28/40 = 0.7, so index 0. Losses 25 give 0.375, so
                    // index 1. Losses 30 give exactly 0.25, which falls into index 2.
                    if (count.TotalCount != null && count.LooseCount != null)
                    {
                        CountLoosesRation.Set(((float)count.LooseCount.Value) / ((float)count.TotalCount.Value));
                        var aliveRatio = ((float)(count.TotalCount.Value - count.LooseCount.Value) / ((float)count.TotalCount.Value));
                        AliveLoosesRation.Set(aliveRatio);

                        if (aliveRatio > 0.5f)
                        {
                            AliveTroopsIndex.Set(0);
                        }
                        else if (aliveRatio <= 0.5f && aliveRatio > 0.25f)
                        {
                            AliveTroopsIndex.Set(1);
                        }
                        else if (aliveRatio <= 0.25f)
                        {
                            AliveTroopsIndex.Set(2);
                        }
                    }
                    else
                    {
                        // With unknown counts the row is drawn as fully alive, but index 3 keeps
                        // it distinct from the known-count states.
                        AliveLoosesRation.Set(1f);
                        CountLoosesRation.Set(0f);
                        AliveTroopsIndex.Set(3);
                    }
                    break;

                case TroopsUsageType.Selectable:
                    // Selectable rows show only the plain total.
                    if (count.TotalCount != null)
                    {
                        countString = count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
            }

            // Written after the switch so both strings are refreshed on every call, even to empty.
            CountAndLooses.Set(countString);
            CountAndAlive.Set(aliveString);
        }

        private void SetTexture(SceneObjectType sot)
        {
            UnitType.Set(sot);
        }

        /// <summary>
        /// A null isBunker matches any row that has a scene type. Otherwise the row's bunker mark
        /// must equal the requested value.
        /// </summary>
        public bool CheckBunkerMark(bool? isBunker)
        {
            return SceneObjType != null && (isBunker == null || MarkedAsBunker == isBunker && isBunker != null);
        }

        public bool CheckKindIdType(TroopsKindId troopsKindId)
        {
            // All matches every row, even one with no scene type.
            return troopsKindId == TroopsKindId.All || (SceneObjType != null && KindId.Value == (int)troopsKindId);
        }

        public void OnOpenUnitInfo()
        {
            // Requires Set to have assigned SceneObjType. The extractor rig troop opens info for
            // the player's highest-level extractor rig building instead of unit info.
            if (SceneObjType.Id == (int)TroopsTypeId.RobotExtractorRig)
            {
                // Rows whose owner type is Foreigh open nothing for this troop type.
                if (_troopsOwnerType == TroopsOwnerType.Foreigh) return;
                UserRef<SceneObject> buildingWithMaxLevel;
                // The building reference is captured while the read context is open. The form is
                // opened only after the context is disposed.
                using (var context = AppModel.ReadUser())
                {
                   buildingWithMaxLevel = UserRef.Make(context, context.Sector.GetBuildingWithMaxLevel(BuildingTypeId.BuildingIdExtractorRig));
                }
                // If the sector has no such building, nothing opens.
                if (!buildingWithMaxLevel.IsNull)
                {
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(buildingWithMaxLevel));
                }
            }
            else
            {
                AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(SceneObjType, UnitInfoContext.UnitSource.NonBuyingSource, lossCount: null, troopOwnerType: _troopsOwnerType));
            }
        }

        public void MarkAsBunkerTroops()
        {
            MarkedAsBunker = true;
        }

        public void OnOpenCallback()
        {
            // The event has no handlers until someone subscribes, hence the null check.
            if (OnOpen != null)
            {
                OnOpen(SceneObjType);
            }
        }
    }
}
