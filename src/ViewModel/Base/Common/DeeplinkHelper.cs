/*
 * Turns deep links into app actions. Profile links can change the account email, reset passwords
 * and restart login, while form links become a DeeplinkQuery. A form query opens at once, after
 * all popups are closed, when the app is active on a main scene. Otherwise it is held in
 * _formQuery until TryParseQueryFromData takes it. Init registers both handlers with the deep-link
 * model.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.DeepLinking;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
using Assets.ViewModel.Base.Common.DeepLink;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.News;
using Assets.ViewModel.Base.Forms.Settings;

namespace Assets.ViewModel.Base.Common
{
  public class DeeplinkHelper
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Pending form query; a newer form link replaces one that has not yet been taken.
    /// </summary>
    private DeeplinkQuery _formQuery;

    public void Init()
    {
      AppModel.DeepLink.AddGameReceiver(DeepLinkTarget.Form, ProcessForm);
      AppModel.DeepLink.AddGameReceiver(DeepLinkTarget.Profile, ProcessProfile);
    }

    private void ProcessProfile(DeepLinkData data)
    {
      // The email change runs only for a non-empty new address that matches the login email
      // pattern.
      if (!String.IsNullOrEmpty(data.NewEmail) && AuthenticateCmd.EmailRegex.IsMatch(data.NewEmail))
      {
        AppModel.Auth.ChangeEmails(data.CurrentEmail, data.NewEmail);
      }

      // Passwords are cleared only together with a restart, and clearing them forces user
      // interaction on the next login.
      if (data.Restart)
      {
        if (data.ClearPassword)
        {
          AppModel.Auth.ResetPasswords(data.CurrentEmail);
          AppModel.Auth.Option = AuthOption.InteractionRequired;
        }

        AppViewModel.Login.RequestRestart();
      }
    }

    private void ProcessForm(DeepLinkData data)
    {
      var query = CreateQueryFromData(data);
      if (query == null)
      {
        return;
      }

      if (AppModel.IsActive 
        && (AppViewModel.CurrentScene == SceneId.Main || AppViewModel.CurrentScene == SceneId.MainSync))
      {
        AppViewModel.CloseAllPopups();
        var parsedQuery = query.GetQuery();
        AppViewModel.Forms.Open(parsedQuery.Type, parsedQuery.State);
      }
      else
      {
        _formQuery = query;
      }
    }

    private static DeeplinkQuery CreateQueryFromData(DeepLinkData data)
    {
      switch ((DeepLinkFormTarget) data.FormTarget)
      {
        case DeepLinkFormTarget.Bank:
          return new DeeplinkQuery(FormType.BankForm);

        case DeepLinkFormTarget.BlackMarket:
          return new DeeplinkQuery(FormType.BlackMarketForm);

        case DeepLinkFormTarget.News:
          var state = new SettingsContext.State {TabToOpen = SettingsContext.Tab.News};
          return new DeeplinkQuery(FormType.SettingsForm, state);

        case DeepLinkFormTarget.LastNews:
          // State is filled by CreateNewsState when the query is opened, so it reflects the
          // messages at that time rather than when the link arrived.
          return new DeeplinkQuery(FormType.NewsForm, action: CreateNewsState);
        
        // Unknown targets yield null, which ProcessForm drops without opening anything.
        default:
          Log.Error("Unknown deeplink form target");
          return null;
      }
    }

    private static void CreateNewsState(DeeplinkQuery query)
    {
      using (var context = AppModel.ReadUserOrUseCurrent())
      {
        var messages = context.Messages.GlobalMessages;
        if (messages == null || messages.Count == 0)
        {
          // No messages still gives a non-null, empty news state.
          query.State = new NewsContext.State();
          return;
        }

        // Picks the highest Id and keeps the earliest on ties: Ids 5, 9, 9, 3 give index 1.
        var lastNewsIndex = 0;
        for (var i = 1; i < messages.Count; i++)
        {
          if (messages[i].Id > messages[lastNewsIndex].Id)
          {
            lastNewsIndex = i;
          }
        }
        query.State = new NewsContext.State
        {
          Index = lastNewsIndex,
          Message = messages[lastNewsIndex]
        };
      }
    }

    public AutoFirstOpenContext.FormQuery TryParseQueryFromData()
    {
      if (_formQuery == null)
      {
        return null;
      }

      var query = _formQuery;
      // Cleared before GetQuery runs, so each pending query is handed out once.
      _formQuery = null;
      return query.GetQuery();
    }
  }
}
