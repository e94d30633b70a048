/*
 * Represents one row of the VIP level list, filled from a Params struct built by the explanation
 * form. Set derives the display values by comparing the level's number and points threshold with
 * the user's current level and points. A click toggles the row's bonuses and reports the level
 * back through the callback, so the parent can collapse the other rows.
 */
using Assets.Model.Base;
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusLevelItemContext : SimpleContext, ISettableContext<VipStatusLevelItemContext.Params>
    {
        public Action<int> CallbackHandler;

        private int _currentLevel;

        private int _points;

        public readonly Property<VipLevelInfo> LevelInfo = new Property<VipLevelInfo>();

        public readonly Collection<VipStatusBonusItemContext> BonusItems = new Collection<VipStatusBonusItemContext>();

        public readonly BoolProperty ShowBonuses = new BoolProperty();

        /// <summary>
        /// Stays -1 until Set supplies the level.
        /// </summary>
        public readonly IntProperty Level = new IntProperty(-1);

        public readonly StringProperty LevelWithPoints = new StringProperty();

        public readonly StringProperty NotEnoughPoints = new StringProperty();

        public readonly BoolProperty CurrentLevel = new BoolProperty();

        /// <summary>
        /// 1 for levels at or below the current level, 0 for higher ones.
        /// </summary>
        public readonly IntProperty AchievedLevel = new IntProperty();

        public readonly BoolProperty HasDailyQuestsAutoCompletion = new BoolProperty();

        public VipStatusLevelItemContext() { }
        
        public void Set(Params data)
        {
            this.LevelInfo.Set(data.LevleInfo);
            this._currentLevel = data.CurrentLevel;
            this._points = data.Points;
            this.ShowBonuses.Set(data.ShowBonuses);
            this.CallbackHandler = data.CallbackHandler;

            this.Level.Set(data.LevleInfo.Level);
            this.LevelWithPoints.Set(Localizer.Instance.Localize("forms-vipStatus-bonusInfo-levelTilteLabel",
                data.LevleInfo.PointsToGet));
            this.CurrentLevel.Set(data.LevleInfo.Level == this._currentLevel);
            // With current level 3, level 3 gets 1 and level 4 gets 0.
            this.AchievedLevel.Set(data.LevleInfo.Level > this._currentLevel ? 0 : 1);

            // With 150 points and a threshold of 200, this is -50, and the message shows 50 points
            // left.
            var remainingPoints = this._points - data.LevleInfo.PointsToGet;

            // When the user has enough points, NotEnoughPoints is left as it was.
            if (remainingPoints<0)
            {
                this.NotEnoughPoints.Set(Localizer.Instance.Localize("forms-vipStatus-bonusInfo-leftPointsToAchieveLevel" ,Math.Abs(remainingPoints)));
            }

            // True if either daily or alliance quest auto-completion is enabled at this level.
            this.HasDailyQuestsAutoCompletion.Set(data.LevleInfo.DailyQuestAutoCompletionEnabled || data.LevleInfo.AllianceQuestAutoCompletionEnabled);
        }

        protected override void OnDisabled()
        {
            this.ShowBonuses.Set(false);
        }

        /// <summary>
        /// The row toggles first and then reports its level; the parent collapses only other
        /// levels, so this row keeps its new state. Set must have run first, or CallbackHandler is
        /// null.
        /// </summary>
        public void OnItemClickHandler()
        {
            this.ShowBonuses.Set(!(bool)this.ShowBonuses);
            this.CallbackHandler(this.LevelInfo.Value.Level);
        }

        /// <summary>
        /// Passed to Set. LevleInfo must be non-null because Set reads its fields directly.
        /// </summary>
        public struct Params
        {
            public VipLevelInfo LevleInfo;
            public int CurrentLevel;
            public int Points;
            public bool ShowBonuses;
            public Action<int> CallbackHandler;
        }
    }
}
