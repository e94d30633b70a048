/*
 * Click binding for a quest's target button that, while a wizard is active, replaces the bound
 * command for some quest target types. The bound int is cast to QuestsUtils.QuestTargetType.
 * Several types just close the current form. The bunker types open the bunker form, on the troops
 * info tab for sending troops or with a default state for upgrades. Any other type, or a click
 * with no active wizard, runs the bound command as usual.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.Views.Base.Common.Binding.Commands;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    class WizardQuestInfoHelper : NguiOnClickBinding
    {
        public BindingPath TypeProperty;

        private Property<int> _typeProperty;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref TypeProperty);
        }

        protected override void Bind()
        {
            base.Bind();
            _typeProperty = this.FindProperty<int>(TypeProperty);
        }

        protected override void OnClick()
        {
            // Without a resolved type property, the click does nothing at all, not even the
            // command.
            if (_typeProperty == null)
                return;

            if (SingletonBehavior<WizardManager2>.Instance.HasActiveWizard)
            {
                switch ((QuestsUtils.QuestTargetType) _typeProperty.Value)
                {
                    case QuestsUtils.QuestTargetType.BlackMarket:
                    case QuestsUtils.QuestTargetType.Help:
                    case QuestsUtils.QuestTargetType.Mail:
                    case QuestsUtils.QuestTargetType.SimpleTroop:
                    case QuestsUtils.QuestTargetType.Technology:
                    case QuestsUtils.QuestTargetType.None:
                        // These cases return, so the bound command isn't invoked.
                        AppViewModel.Forms.Close();
                        return;
                    case QuestsUtils.QuestTargetType.BunkerSendTroops:
                        AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
                        {
                            TabToOpen = BunkerContext.Tab.TroopsInfo
                        });
                        return;
                    case QuestsUtils.QuestTargetType.BunkerUpgrade:
                        AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State());
                        return;
                }
            }

            InvokeCommand();
        }
    }
}
