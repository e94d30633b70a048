/*
 * One selectable rank row in the broadcast rank picker. Set fills its localized name, its position
 * and whether it is the last row, and OnClick toggles the selection. Every row starts selected.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceBroadcastMessage
{
    public class RankCheckerItemContext : SimpleContext
    {
        public AllianceMemberRankId RankId;
        public readonly BoolProperty Selected = new BoolProperty(true);
        public readonly StringProperty RankName = new StringProperty();
        public readonly IntProperty RankIndex = new IntProperty();
        public readonly BoolProperty LastRankInTable = new BoolProperty();

        public bool IsSelected
        {
            get { return Selected.Value; }
        }

        public RankCheckerItemContext Set(string rankName, int index, AllianceMemberRankId id)
        {
            RankId = id;
            // The localization key is built from the lowercased rank name, so a name of Leader
            // looks up ranks-leader.
            RankName.Set(Localizer.Instance.Localize("ranks-" + rankName.ToLower()));
            RankIndex.Set(index);
            // Recruit and any rank value above it count as the last row.
            LastRankInTable.Set(RankId >= AllianceMemberRankId.Recruit);
            return this;
        }

        public void OnClick()
        {
            // The Deputy row cannot be toggled, so it stays in whatever state it has, selected by
            // default.
            if (RankId != AllianceMemberRankId.Deputy)
                Selected.Set(!Selected.Value);
        }
    }
}
