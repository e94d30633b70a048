/*
 * Sends an alliance-settings change under the command name "Alliance.UpdateSettings" and, in
 * OnOkPartial, writes the same values into the local user's alliance model. The constructor packs
 * its arguments into one Input object and reconciles NewMembersEnabled with the stored membership
 * flag. It then passes Input to Init, and OnOkPartial later reads that same object.
 */
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
	public class UpdateAllianceSettingsCmd : AllianceCmd<UpdateAllianceSettingsCmd.Input>
	{
		/// <summary>
		/// Payload shared by Init and OnOkPartial; a null reference field in it leaves that setting
		/// unchanged locally.
		/// </summary>
		private readonly Input _input;

		public UpdateAllianceSettingsCmd(
			string description,
			string extentedDescription,
			int requiredMemberLevel = -1,
			bool newMembersEnabled = true,
			Language language = Language.None,
			AllianceAcademyData academyData = null)
		{
			_input =
				new Input
				{
					Description = description,
					ExtendedDescription = extentedDescription,
					RequiredMemberLevel = requiredMemberLevel,
					NewMembersEnabled = newMembersEnabled,
					Language = language,
					AcademyData = academyData
				};

			using (var user = AppModel.ReadUser())
			{
				// Whenever a description is sent, the caller's newMembersEnabled argument is
				// dropped and the flag already stored on the user is sent instead.
				if (_input.Description != null)
				{
					//!!! хак, чтобы не перетрать новое значение при оффлайн нюансах этого параметра
					_input.NewMembersEnabled = user.Alliance.Membership.NewMembersEnabled;
				}
			}

			// Runs after the adjustment above, so the object Init receives already holds the
			// reconciled flag.
			Init("Alliance.UpdateSettings", _input);
		}

		protected override void OnOkPartial()
		{
			using (var user = AppModel.EditUser())
			{
				if (_input.Description != null)
					user.Alliance.Appearance.Description = _input.Description;

				if (_input.ExtendedDescription != null)
					user.Alliance.Appearance.ExtendedDescription = _input.ExtendedDescription;

				if (_input.RequiredMemberLevel != null)
					user.Alliance.Membership.RequiredMemberLevel = _input.RequiredMemberLevel;

				if (_input.Language != null)
					user.Alliance.Membership.Language = _input.Language.Value;


				if (_input.AcademyData != null)
					user.Alliance.SetAcademyData(_input.AcademyData);

				// Unlike the other settings, this bool has no null state, so it is written on
				// every call.
				user.Alliance.Membership.NewMembersEnabled = _input.NewMembersEnabled;
			}
		}

		public class Input
		{
			[Json("d")]
			public string Description;

			[Json("e")]
			public string ExtendedDescription;

			[Json("r")]
			public int? RequiredMemberLevel;

			[Json("n")]
			public bool NewMembersEnabled;

			[Json("l")]
			public Language? Language;

			[Json("a")]
			public AllianceAcademyData AcademyData;
		}
	}
}
