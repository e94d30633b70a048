/*
 * Provides display flags and texts for one element of a tree, plus helpers for derived contexts.
 * RefreshRoutes reads the parts list of the assigned DataElement and sets one flag per route or
 * shape kind it finds. SetTime formats a remaining time into Time, and SetTextColor picks a color
 * index from the current and maximum level.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;

    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;

    using JetBrains.Annotations;

    public class ThreeElementContext : RefreshableContext
    {
        #region Fields and Properties

        public readonly BoolProperty Left = new BoolProperty();

        public readonly BoolProperty Right = new BoolProperty();

        public readonly BoolProperty Top = new BoolProperty();

        public readonly BoolProperty Bottom = new BoolProperty();

        public readonly BoolProperty Square = new BoolProperty();

        public readonly BoolProperty ShortSimple = new BoolProperty();

        public readonly BoolProperty ShortExtended = new BoolProperty();

        public readonly BoolProperty Long = new BoolProperty();

        public readonly BoolProperty IsLongExtended = new BoolProperty();

        public readonly StringProperty Name = new StringProperty();

        public readonly IntProperty TextColorIndex = new IntProperty();

        public readonly BoolProperty IsDataExists = new BoolProperty();

        public readonly BoolProperty IsDeveloped = new BoolProperty();

        public readonly BoolProperty IsAvailable = new BoolProperty();

        public readonly StringProperty Level = new StringProperty();

        public readonly StringProperty Time = new StringProperty();

        public readonly BoolProperty ShowTime = new BoolProperty();

        public readonly BoolProperty IsInProgress = new BoolProperty();

        /// <summary>
        /// While this is null, RefreshRoutes returns early and leaves every flag as it was.
        /// </summary>
        public TreeElement DataElement;

        protected int ElementLevel;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The refresh routes.
        /// </summary>
        public void RefreshRoutes()
        {
            if (this.DataElement == null)
            {
                return;
            }

            // Each flag is checked on its own, so several can be true at once, such as both Left
            // and Top.
            this.Left.Set(PartUtils.IsExists(this.DataElement.Elements, Part.LeftIn));
            this.Right.Set(PartUtils.IsExists(this.DataElement.Elements, Part.RightIn));
            this.Top.Set(PartUtils.IsExists(this.DataElement.Elements, Part.TopIn));
            this.Bottom.Set(PartUtils.IsExists(this.DataElement.Elements, Part.BottomIn));
            this.Square.Set(PartUtils.IsExists(this.DataElement.Elements, Part.Square));
            this.ShortSimple.Set(PartUtils.IsExists(this.DataElement.Elements, Part.ShortSimple));
            this.ShortExtended.Set(PartUtils.IsExists(this.DataElement.Elements, Part.ShortExtended));
            this.Long.Set(PartUtils.IsExists(this.DataElement.Elements, Part.Long));
            this.IsLongExtended.Set(PartUtils.IsExists(this.DataElement.Elements, Part.IsLongExtended));
        }

        #endregion

        #region Methods

        protected void SetTime(TimeSpan time)
        {
            this.Time.Set(FormatHelper.GetDateTimeString(
                    time, DateFormatModes.ThreeValues));
        }

        protected void SetTextColor(int currentLevel, int maxLevel)
        {
            // Index 1 means the maximum level is reached, 2 means level 0, and 0 means any level
            // in between. For example, level 3 of 5 gives 0, 5 of 5 gives 1 and 0 of 5 gives 2.
            // When maxLevel is 0 the maximum check comes first, so level 0 gives 1.
            this.TextColorIndex.Set(maxLevel != currentLevel ? currentLevel != 0 ? 0 : 2 : 1);
        }

        #endregion
    }
}
