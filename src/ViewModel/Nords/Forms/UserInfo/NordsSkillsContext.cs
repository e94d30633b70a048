/*
 * Skill-tree view model for the Nords user info form, adding per-cell activity on top of the base
 * obelisk skill tree. After the base class builds or refreshes the rows, SetActivity walks them
 * from the last row upward and sets each cell's IsActive from the cell in the same column one row
 * below. OnApply discards skill points. The first discard only needs a confirmation box; later
 * discards go through the discard popup, which receives the points and OnCancel as its callback.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Obelisk;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Nords.Popups;
using AppModel = Assets.Model.Base.AppModel;
using AppViewModel = Assets.ViewModel.Base.AppViewModel;
using Contextes = Assets.ViewModel.Base.Common.Contextes.Core;
namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    public class NordsSkillsContext : ObeliskContext
    {
        public NordsSkillsContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);
            // Must run after base.Initialize so that SkillTreeRows is already filled.
            SetActivity();
        }

        protected override void RefreshAllSkills(UserReadContext user)
        {
            base.RefreshAllSkills(user);
            SetActivity();
        }

        /// <summary>
        /// Row 0 is only ever a target, and the last row's IsActive is never set here. The loop
        /// runs from high to low index, so an empty cell hands on the value it has just received.
        /// With rows 0..2 and an empty row 1, row 0 ends up copying the flag computed from row 2.
        /// </summary>
        protected void SetActivity()
        {
            for (int i = SkillTreeRows.Count - 1; i > 0; i--)
            {
                NordsSkillsItemContext curr = (NordsSkillsItemContext)SkillTreeRows[i].First;
                NordsSkillsItemContext next = (NordsSkillsItemContext)SkillTreeRows[i - 1].First;
                SetActive(curr, next);

                curr = (NordsSkillsItemContext)SkillTreeRows[i].Third;
                next = (NordsSkillsItemContext)SkillTreeRows[i - 1].Third;
                SetActive(curr, next);

                curr = (NordsSkillsItemContext)SkillTreeRows[i].Second;
                next = (NordsSkillsItemContext)SkillTreeRows[i - 1].Second;
                SetActive(curr, next);
            }
        }

        /// <summary>
        /// A cell with data activates the cell above when it is developed or available. An empty
        /// cell just passes its own IsActive on.
        /// </summary>
        private void SetActive(NordsSkillsItemContext curr, NordsSkillsItemContext next)
        {
            if (curr.IsDataExists)
            {
                next.IsActive.Set(curr.IsDeveloped || curr.IsAvailable);
            }
            else
            {
                next.IsActive.Set(curr.IsActive);
            }
        }

        /// <summary>
        /// Yields height - count + 1 rows. For example, count 3 and height 5 gives 3 rows; nothing
        /// is yielded when count &gt; height. Every cell is a NordsSkillsItemContext, which the
        /// casts in SetActivity rely on.
        /// </summary>
        protected override IEnumerable<SkillTreeRowContext> GetRows(int count, int height)
        {
            for (; count <= height; count++)
            {
                yield return new SkillTreeRowContext(new NordsSkillsItemContext(),
                    new NordsSkillsItemContext(), new NordsSkillsItemContext());
            }
        }

        public void OnApply()
        {
            bool isFirstDiscard;
            // The user read context is disposed before any dialog opens, so only the flag is kept.
            using (UserReadContext user = AppModel.ReadUser())
            {
                isFirstDiscard = user.Skills.PointDiscardsCount == 0;
            }

            if (isFirstDiscard)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formSkillsTreeBase_first_time_free"), DialogResult.Yes | DialogResult.No, false,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            // On success the pending selection is cancelled and the form is marked
                            // dirty so it refreshes; "No" does nothing.
                            new DiscardPointsByItemCmd(PointsToDiscardList).IfOk(
                                cmd =>
                                {
                                    OnCancel();
                                    MarkAsDirty();
                                })
                                .Execute();
                        }
                    }, null, null);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.DiscardSkillPointsPopup, new DiscardSkillPointsPopupContext.State { PointsToDiscard = PointsToDiscardList, Callback = OnCancel });
            }
        }
    }
}
