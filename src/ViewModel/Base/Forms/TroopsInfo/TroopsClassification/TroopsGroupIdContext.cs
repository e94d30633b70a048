/*
 * Builds one troop group of the troops list. Set splits the group's troops into attacking,
 * defensive and recon buckets, honouring the kind filter. Each bucket goes into its
 * TroopsKindIdContext with one emitter-derived mutation type, and the group is shown only when a
 * bucket is non-empty. GetGroupIdTroopsList later collects the row contexts for a kind and
 * decorates them using the group id and emitter level stored by Set. GetGroupIdSelectedTroops
 * merges the selections of the three kinds into one dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using TroopsUsageType = Assets.ViewModel.Base.Controls.TroopsUsageType;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsGroupIdContext : SimpleContext
    {
        /*** Public Structors ***/
        public struct Params
        {
            public Dictionary<SceneObjectType, TroopsCount> Troops;

            public TroopsGroupId            GroupId;
            public TroopsKindId             FilterKindId;
            public TroopsUsageType          TroopsUsageType;
            public TroopsOwnerType          TroopsOwnerType;
            public int?                     EmitterLevel;
            public TroopMutationType        TroopMutationType;
            public Dictionary<int, long>    BunkerTroops;
        }

        /*** Public Fields ***/
        public readonly BoolProperty        IsVisible           = new BoolProperty();
        public readonly BoolProperty        RequirmentVisibility= new BoolProperty();
        public readonly BoolProperty        IsVisibleStrategy   = new BoolProperty();
        public readonly StringProperty      GroupTitle          = new StringProperty();
        public readonly StringProperty      RequiredEmitterText = new StringProperty();
        public readonly IntProperty         GroupIconId         = new IntProperty();

        public readonly TroopsKindIdContext Attacking           = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Defensive           = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Recon               = new TroopsKindIdContext();

        /*** Private Fields ***/
        private TroopsGroupId _groupId;
        /// <summary>
        /// Stored at the end of Set and read by GetGroupIdTroopsList, which therefore reflects the
        /// last Set call.
        /// </summary>
        private int? _emitterLevel;


        /*** Public Methods ***/
        public void Set(UserReadContext user, Params data)
        {
            _groupId = data.GroupId;
            GroupTitle.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsGroupIdTitle((int)_groupId));
            GroupIconId.Set((int)TroopsHelper.GetTroopsGroupIconId(_groupId));

            Dictionary<SceneObjectType, TroopsCount> attString, defString, reconString;
            // Each output dictionary holds only the troops of one kind that pass FilterKindId, and
            // may be empty.
            TroopsSortingHelper.SortTroopsByKindId(data.Troops, data.FilterKindId, out attString, out defString, out reconString);

            // Computed once so all three kinds share the same mutation type for this group and
            // emitter level.
            var emitterMutation = TroopsInEmitterHelper.GetTroopsMutationType(user, data.EmitterLevel, data.GroupId, data.TroopMutationType);

            Attacking.Set(user, TroopsInfoHelper.GetTroopKindIdParams(attString, TroopsKindId.Attacking, data, emitterMutation));
            Defensive.Set(user, TroopsInfoHelper.GetTroopKindIdParams(defString, TroopsKindId.Defensive, data, emitterMutation));
            Recon.Set(user, TroopsInfoHelper.GetTroopKindIdParams(reconString, TroopsKindId.Recon, data, emitterMutation));

            // The group is hidden only when all three buckets end up empty.
            var isVisible = attString.Count > 0 || defString.Count > 0 || reconString.Count > 0;
            IsVisible.Set(isVisible);

            _emitterLevel = data.EmitterLevel;
        }

        public IEnumerable<TroopItemContext> GetGroupIdTroopsList(UserReadContext user, TroopsKindId kindId)
        {
            var troops = TroopsSortingHelper.GetKindIdTroops(kindId, Attacking, Defensive, Recon).ToList();
            // An empty result is returned before any header or strike decoration is applied.
            if (troops.Count == 0) return troops;

            // Bunker rows form their own block with their own header and strike line, listed after
            // the non-bunker rows.
            var notBunkerTroops = troops.Where(t => !t.MarkedAsBunker).ToList();
            var bunkerTroops = troops.Where(t => t.MarkedAsBunker).ToList();

            var groupTitle = TroopsLocalizationHelper.GetTroopsGroupIdTitle((int)_groupId);
            if (notBunkerTroops.Count > 0)
                SetTroopsUiDetails(user, notBunkerTroops, _emitterLevel, IsVisible, _groupId, groupTitle);

            if (bunkerTroops.Count > 0)
                SetTroopsUiDetails(user, bunkerTroops, _emitterLevel, IsVisible, _groupId, groupTitle);

            // The two lists partition the same source, so Union yields the non-bunker rows
            // followed by the bunker rows.
            var unitedTroops = notBunkerTroops.Union(bunkerTroops);
            return unitedTroops;
        }

        private static void SetTroopsUiDetails(UserReadContext user, List<TroopItemContext> troops, int? emitterlevel, bool isVisible,TroopsGroupId groupId, string groupTitle)
        {
            // The first row carries the group title and the last row the strike line. With a
            // single row, both land on the same item.
            troops.First().SendTroop.SetGroupTitle(true, groupTitle, false, groupId);
            troops.Last().SendTroop.SetStrikeVisibility(true);
            // Required-emitter info is added only when the group has an emitter level and is
            // currently visible.
            if (emitterlevel != null && isVisible)
                TroopsInEmitterHelper.SetRequiredEmmitterInfo(user, troops, groupId, emitterlevel.Value);
        }

        public Dictionary<int, long> GetGroupIdSelectedTroops()
        {
            // Union drops only pairs that match in both key and value, so ToDictionary requires
            // each troop id to appear at most once across the three kinds.
            var grouped =
                Attacking.GetKindIdSelectedTroops().Union(Defensive.GetKindIdSelectedTroops()).Union(Recon.GetKindIdSelectedTroops());
            return grouped.ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
