/*
 * Backs one selectable rank entry, with an icon key, localized text, a selection flag and an
 * optional callback that receives the rank. OnSelect always selects the entry and notifies.
 * OnInvert toggles it and notifies only when the entry becomes selected. Check and Uncheck change
 * the selection without calling back.
 */
using System;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class RankListItemContext : SimpleContext
    {
        #region Constructor

        public RankListItemContext() { }

        #endregion

        #region Private

        private Action<AllianceMemberRankId> _action;

        #endregion

        #region Rank

        public AllianceMemberRankId Rank { get; private set; }

        #endregion

        #region Properties

        public readonly StringProperty RankIcon = new StringProperty();
        public readonly StringProperty RankText = new StringProperty();
        public readonly BoolProperty IsSelected = new BoolProperty();

        #endregion

        #region Set

        public RankListItemContext Set(AllianceMemberRankId rank, bool isSelected, Action<AllianceMemberRankId> action)
        {
            Rank = rank;
            var rankString = rank.ToString();
            RankIcon.Set(rankString);
            // The localization key is built from the lowercased enum name. For example, Deputy
            // becomes "ranks-deputy".
            RankText.Set(Localizer.Instance.Localize(string.Format("ranks-{0}", rankString.ToLower())));
            IsSelected.Set(isSelected);
            // A null action keeps any callback set earlier instead of clearing it.
            if (action != null)
                _action = action;
            return this;
        }
        #endregion
        #region Check

        public void Check()
        {
            IsSelected.Set(true);
        }

        public void Uncheck()
        {
            IsSelected.Set(false);
        }

        #endregion
        #region OnSelect

        public void OnSelect()
        {
            IsSelected.Set(true);
            if (_action != null)
                _action.Invoke(Rank);
        }

        #endregion

        #region OnInvert

        public void OnInvert()
        {
            IsSelected.Set(!IsSelected);
            // The callback fires only when the toggle leaves the entry selected.
            if (_action != null && IsSelected)
                _action.Invoke(Rank);
        }

        #endregion
    }
}
