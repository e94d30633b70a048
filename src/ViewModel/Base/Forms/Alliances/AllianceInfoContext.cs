/*
 * Shows the public info of one alliance, chosen by the AllianceId in the form state. Each refresh,
 * including one after the user's alliance changes, sends a visit command for that id and blocks
 * the waiting view while it runs. On success it fills the header and the extended description from
 * the returned data.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Forms.Alliances
{
	public class AllianceInfoContext : FormContext<AllianceInfoContext.State>
	{
		public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowDescriptionText = new BoolProperty();

		public class State
		{
			/// <summary>
			/// -1 is the value used when no alliance id has been given.
			/// </summary>
			public long AllianceId = -1;
		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-allianceInfoForm-formTitle"));
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			new AllianceVisitCmd(CurrentState.AllianceId)
				.IfStarting(cmd => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);})
				.IfFinished(cmd =>{ AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);})
				.IfOk(cmd =>
				      {
					      var command = (AllianceVisitCmd) cmd;
					      // The header is filled with a read context opened inside the callback
					      // and disposed right after, not with the user passed to Refresh.
					      using (UserReadContext userReadContext = AppModel.ReadUser())
					      {
						      AllianceInfoHeader.Set(userReadContext, command.Dto.GameData, command.Dto.Name,
						                             command.Dto.RatingLevelPos, command.Dto.RatingValue, CurrentState.AllianceId);
					      }
						  Description.Set(command.Dto.GameData.AppearanceData.ExtendedDescription);
						  // Description must be set first, because the flag reads its stored
						  // value; null or empty text hides the description.
						  ShowDescriptionText.Set(!string.IsNullOrEmpty(Description.Value));
					  }).Execute();
		}
	}
}
