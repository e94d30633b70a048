/*
 * Formats one row of the VIP bonus list. Set localizes the explanation key and picks the counter
 * text from IconIndex: "+N" for the quest-count icons, a hidden empty counter for the autocomplete
 * and chat icons, and "N%" for every other icon.
 */
namespace Assets.ViewModel.Base.Forms.VipStatus
{
    using Assets.Model.Base.Common.Localization;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class VipStatusBonusItemContext : SimpleContext, ISettableContext<VipStatusBonusItemContext.Params>
    {
        public class Params
        {
            public int IconIndex;
            public int BonusCounter;
            public string Explanation;
        }

        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty BonusCounter = new StringProperty();
        public readonly StringProperty Explanation = new StringProperty();
        public readonly BoolProperty ShowBonusCounter = new BoolProperty(true);

        public void Set(Params data)
        {
            this.IconIndex.Set(data.IconIndex);
            // Explanation arrives as a localization key and is stored already translated.
            this.Explanation.Set(Localizer.Instance.Localize(data.Explanation));

            this.ShowBonusCounter.Set(true);
            switch (this.IconIndex.Value)
            {
                // Count-style bonuses are prefixed with a plus sign. Example: 3 becomes "+3".
                case 9:
                case 10:
                case 11:
                case 14:
                    this.BonusCounter.Set("+" + data.BonusCounter);
                    break;
                case 12:
                case 13:
                    // ShowBonusCounter is reset to true on every Set, so only these rows hide it.
                    this.BonusCounter.Set(string.Empty);
                    this.ShowBonusCounter.Set(false);
                    break;
                // All other icons are treated as percentages. Example: 15 becomes "15%".
                default:
                    this.BonusCounter.Set(data.BonusCounter + "%");
                    break;
            }
        }
    }
}
