/*
 * Fills the chat language list from the enabled languages. It marks the alliance language as
 * selected and flags each language whose regional chat room bans the user. IsBanned shows whether
 * any language is banned.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Chat;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceSettings;

namespace Assets.ViewModel.Base.Popups
{
public class ChatLanguagePopupContext : ChooseLanguageContext
{
    public readonly BoolProperty IsBanned = new BoolProperty();
    public readonly BoolProperty IsCancelable = new BoolProperty(true);
    private bool _isAnyBanned;

    protected override void Set()
    {
        // IsBanned is read after CollectionUtils.Set because the flag only changes while the lazy
        // GetLanguages sequence is enumerated.
        _isAnyBanned = false;
        CollectionUtils.Set(LanguageListItems, GetLanguages());
        IsBanned.Set(_isAnyBanned);
    }

    private IEnumerable<LanguageListItemContext.State> GetLanguages()
    {
        foreach (var language in AppModel.Settings.GetEnabledLanguages())
        {
            var banned = false;
            var banInfo = AppModel.Chat.GetBanInfo(AppModel.Chat.GetRegionalRoomId(language));
            // A ban counts only while its end time is after the current server time; a null end
            // time counts as no ban.
            if (banInfo != null && banInfo.BannedUnil != null && banInfo.BannedUnil.Value > AppModel.ServerTime.UtcNow)
            {
                banned = true;
                _isAnyBanned = true;
            }
            yield return new LanguageListItemContext.State
            {
                Banned = banned,
                Language = language,
                Selected = language == CurrentState.AllianceLanguage,
                OnItemClick = OnClick
            };
        }
    }
}
}
