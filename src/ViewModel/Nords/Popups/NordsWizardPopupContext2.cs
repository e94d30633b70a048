/*
 * Runs the wizard popup shown around an attack on the player. On enable it requests the newest
 * military adviser messages and marks the context dirty when that succeeds. Refresh only records
 * the hero type, while SetText chooses the button and body text from the Intro flag and the
 * character type. OnOpenBattle finds the battle-result message, plays the battle and, once its
 * animation closes, queues the battle result form through the stored message id.
 */
using System.Linq;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;

namespace Assets.ViewModel.Nords.Popups
{
    public class NordsWizardPopupContext2 : PopupContextRefreshable
    {
        /// <summary>
        /// Set by OnOpenBattle and read by OnCloseBattleAnimation, which runs later as the battle's
        /// close callback.
        /// </summary>
        private long? _messageId;

        public readonly IntProperty  HeroIndex = new IntProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly BoolProperty Intro = new BoolProperty();

        protected override void OnEnabled()
        {
            base.OnEnabled();
            
            //get battle report
            var cmd = new Model.Base.Gameplay.Messages.Commands.GetNewestMessagesCmd(Model.Base.Gameplay.Messages.AdviserTypeId.Military);
            
            // The result of the command is not read here; success only marks the context dirty.
            cmd.IfOk(youDeadCmd => MarkAsDirty()).Execute();
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            HeroIndex.Set(user.Character.CharacterTypeId);
        }

        public void SetText()
        {
            // Intro is true for the opening step (watch-battle button) and false for the closing
            // step (continue button).
            ButtonText.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-watchBattle" : "controls-wizardPopup-continueButtonText"));
            using (var user = Model.Base.AppModel.ReadUser())
            {
                // Character types outside these six cases leave Text unchanged.
                switch (user.Character.CharacterTypeId)
                {
                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Nord_Male:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ?  "controls-wizardPopup-weAreUnderAttack-NordMale-intro" : "controls-wizardPopup-weAreUnderAttack-NordMale-outro"));
                        break;

                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Nord_Female:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-NordFemale-intro" : "controls-wizardPopup-weAreUnderAttack-NordFemale-outro"));
                        break;

                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Elf_Male:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-ElfMale-intro" : "controls-wizardPopup-weAreUnderAttack-ElfMale-outro"));
                        break;

                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Elf_Female:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-ElfFemale-intro" : "controls-wizardPopup-weAreUnderAttack-ElfFemale-outro"));
                        break;

                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Orc_Male:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-OrcMale-intro" : "controls-wizardPopup-weAreUnderAttack-OrcMale-outro"));
                        break;

                    case (int)Model.Base.Gameplay.Users.Hero.LeaderType.Orc_Female:
                        Text.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(Intro ? "controls-wizardPopup-weAreUnderAttack-OrcFemale-intro" : "controls-wizardPopup-weAreUnderAttack-OrcFemale-outro"));
                        break;
                }

            }
        }


        public void OnOpenBattle()
        {
            long? battleResultId;

            //find battle result
            using (var user = Model.Base.AppModel.ReadUserOrUseCurrent())
            {
                // The matching battle is one whose attacker id is the negated user id; for a user
                // id of 42 the attacker id must be -42. Only the first such message is used.
                var battle = user.Messages.Repository.Messages.FirstOrDefault(m => m.Body.BattleResult != null && m.Body.BattleResult.AttackerUserId == user.Id*-1);
                battleResultId = battle != null ? battle.Header.Id : new long?();
            }

            
            // Without a matching message no battle opens and _messageId keeps its previous value.
            if (!battleResultId.HasValue) return;

            //open battle
            _messageId = battleResultId;
            AppViewModel.MainScene.OpenBattle(battleResultId.Value, OnCloseBattleAnimation);
        }

        private void OnCloseBattleAnimation()
        {
            //open result window
            if (_messageId.HasValue)
            {
                // The form is not opened directly; it is added to the required forms that
                // AutoFirstOpenContext opens.
                AutoFirstOpenContext.RequiredFormTypes.Add(new AutoFirstOpenContext.FormQuery(Base.FormType.BattleResultForm, new Base.Forms.MailForm.BattleResultContext.State { MessageId = _messageId.Value }));
            }
        }
    }
}
