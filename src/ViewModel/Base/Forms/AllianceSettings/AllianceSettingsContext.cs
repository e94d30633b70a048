/*
 * Drives the alliance settings form: it shows language, description, member counts, required
 * member level and academy capacity, and sends edits back. Initialize sets the level and academy
 * bounds once. Refresh reloads every displayed value from the user's alliance data and caches the
 * language, academy data and member limit that the later actions use. A language picked in the
 * popup stays local until SaveSettings sends it, together with the description and required level,
 * in one command. IncreaseMembersCapacity asks for purchase confirmation of the next extension
 * tier.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.AllianceSettings
{
  public class AllianceSettingsContext : FormContext<AllianceSettingsContext.State>
  {
    private const int MaxLevel = 100;
    private const int MaxAcademyPlacesQuantity = 100;
    private const int MinAcademyPlacesQuantity = 1;
    /// <summary>
    /// Cached by Refresh and sent back by SaveSettings, which replaces null with enabled academy
    /// data.
    /// </summary>
    private AllianceAcademyData _allianceAcademyData;
    /// <summary>
    /// Working copy of the language: SetLanguage changes it, and SaveSettings sends it.
    /// </summary>
    private Language _language;
    public readonly StringProperty InfoText;
    public readonly StringProperty DescriptionText;
    public readonly StringProperty MembersLabel;
    public readonly IntProperty CountryFlag;
    public readonly BoolProperty ShowIncreaseButton;
    public readonly StringProperty MembersCurrentCount;
    public readonly StringProperty MembersMaxCurrent;
    public readonly StringProperty AcademyPlacesAvailable;
    public readonly IntProperty MaxLevelValue;
    public readonly IntProperty MinLevelValue;
    public readonly IntProperty MaxAcademyPlaces;
    public readonly IntProperty MinAcademyPlaces;
    public readonly IntProperty RequiredLevel;
    /// <summary>
    /// Member limit captured at the last Refresh, used to find the next extension tier.
    /// </summary>
    private int _currentMembersLimit;

    public AllianceSettingsContext()
    {
      this.InfoText = new StringProperty();
      this.DescriptionText = new StringProperty();
      this.MembersLabel = new StringProperty();
      this.CountryFlag = new IntProperty();
      this.ShowIncreaseButton = new BoolProperty();
      this.MembersCurrentCount = new StringProperty();
      this.MembersMaxCurrent = new StringProperty();
      this.AcademyPlacesAvailable = new StringProperty();
      this.MaxLevelValue = new IntProperty();
      this.MinLevelValue = new IntProperty();
      this.MaxAcademyPlaces = new IntProperty();
      this.MinAcademyPlaces = new IntProperty();
      // Starts at 1 until Refresh sets the effective level.
      this.RequiredLevel = new IntProperty( 1 );
    }

    protected override void Initialize( UserReadContext user )
    {
      this.MaxLevelValue.Set( 100 );
      // The lower bound of the required level comes from static alliance data, and the upper bound
      // is fixed at 100.
      this.MinLevelValue.Set( StaticData.Current.AllianceData.MinimumMemberLevel );
      this.MaxAcademyPlaces.Set( 100 );
      this.MinAcademyPlaces.Set( 1 );
    }

    protected override void Refresh( UserReadContext user )
    {
      this.TitleText.SetLocalizedValue( "forms-allianceSettingsForm-formTitle" );
      this.InfoText.SetLocalizedValue( "forms-allianceSettingsForm-infoText" );
      this._language = user.Alliance.Membership.Language;
      // An alliance with no language is shown as English, and it is saved as English too.
      if (this._language == Language.None)
        this._language = Language.English;
      this.CountryFlag.Set( (int) this._language );
      this.DescriptionText.Set( user.Alliance.Appearance.ExtendedDescription );
      this.MembersLabel.SetLocalizedValue( "forms-allianceSettingsForm-members" );
      // Trainees are left out of the current member count.
      this.MembersCurrentCount.Set( user.Alliance.Membership.Members.Where<AllianceMember>( m => m.RankId != AllianceMemberRankId.Trainee ).ToList<AllianceMember>().Count );
      int requiredLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
      int? storedRequiredLevel = user.Alliance.Membership.RequiredMemberLevel;
      if (storedRequiredLevel.HasValue)
      {
        storedRequiredLevel = user.Alliance.Membership.RequiredMemberLevel;
        int storedLevel = storedRequiredLevel.Value;
        int minimumMemberLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
        // The stored level replaces the minimum only when it is strictly above it. With a minimum
        // of 10, a stored 8 gives 10 and a stored 15 gives 15.
        if (storedLevel > minimumMemberLevel)
          requiredLevel = user.Alliance.Membership.RequiredMemberLevel.Value;
      }
      this.RequiredLevel.Set( requiredLevel );
      this.AcademyPlacesAvailable.Set( user.Alliance.Academy == null ? 0 : user.Alliance.Academy.CurrentCapacity );
      this._allianceAcademyData = user.Alliance.Academy;
      this._currentMembersLimit = user.Alliance.Membership.MembersLimit;
      // The button is hidden once the limit equals the last extension's limit. Last throws on an
      // empty sequence, so static data must list at least one extension.
      this.ShowIncreaseButton.Set( this._currentMembersLimit != StaticData.Current.AllianceData.AllianceExtensions.Last<AllianceExtension>().MembersLimit );
      this.MembersMaxCurrent.Set( this._currentMembersLimit );
    }

    public void OnLanguageOpen()
    {
      // The popup reports the choice through SetLanguage, and nothing is saved until SaveSettings.
      AppViewModel.Popups.Open( PopupType.ChooseLanguagePopup, new ChooseLanguageContext.State()
      {
        AllianceLanguage = this._language,
        OnLanguageChoosen = new System.Action<Language>( this.SetLanguage )
      } );
    }

    private void SetLanguage( Language language )
    {
      this._language = language;
      this.CountryFlag.Set( (int) language );
    }

    public void SetMembersCredentials()
    {
      AppViewModel.Forms.Open( FormType.RankPermissionsForm, null );
    }

    public void SaveSettings()
    {
      string descriptionText = string.Empty;
      if (!string.IsNullOrEmpty( this.DescriptionText.Value ))
        descriptionText = Regex.Replace( this.DescriptionText.Value, "( |\\r?\\n)\\1+", "$1" );
      // When the alliance has no academy data, saving sends data with the academy switched on.
      if (this._allianceAcademyData == null)
        this._allianceAcademyData = new AllianceAcademyData()
        {
          AcademyEnabled = true,
          AcademyWasEverEnabled = new bool?( true )
        };
      // The form returns to the previous one only if the command succeeds.
      new UpdateAllianceSettingsCmd( string.Empty, descriptionText, this.RequiredLevel.Value, false, this._language, this._allianceAcademyData ).IfOk( cmd => AppViewModel.Forms.OpenPrevious() ).Execute();
    }

    public void IncreaseMembersCapacity()
    {
      // The next tier must be exactly 10 above the current limit, so a limit of 40 looks for 50.
      // If no tier matches, nothing opens.
      AllianceExtension allianceExtension = StaticData.Current.AllianceData.AllianceExtensions.FirstOrDefault<AllianceExtension>( e => e.MembersLimit == this._currentMembersLimit + 10 );
      if (allianceExtension == null)
        return;
      // AllianceExtendCmd is built here, but only its Execute is handed to the popup as the
      // confirm action, and on success a message box is shown. The info text receives the new
      // member limit as its argument.
      AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation( allianceExtension.Price, new System.Action( new AllianceExtendCmd( this.CurrentState.AllianceId, allianceExtension ).IfOk( cmd => AppViewModel.Dialogs.OpenMessageBox( Assets.Model.Base.Common.Localization.Localizer.Instance.Localize( "popup-messageBox-allianceMemenbersCapacityIncreased" ), DialogResult.Ok, true, null, null, null ) ).Execute ), new System.DateTime?() ).ApplyText( Assets.Model.Base.Common.Localization.Localizer.Instance.Localize( "popup-purchaseConformation-increaseMembersCapacityInfoText" ,  allianceExtension.MembersLimit), null));
    }

    public class State
    {
      /// <summary>
      /// Defaults to -1, and IncreaseMembersCapacity passes this id to the extension command.
      /// </summary>
      public long AllianceId = -1L;
    }
  }
}
