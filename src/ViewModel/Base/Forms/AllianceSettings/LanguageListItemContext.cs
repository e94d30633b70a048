/*
 * Represents one selectable row in a language list. Set copies a State into the bindable name,
 * index, selected and banned values and stores the click callback. OnClick marks the row selected
 * and reports its language through that callback.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceSettings
{
  public class LanguageListItemContext : SimpleContext, ISettableContext<LanguageListItemContext.State>
  {
    /// <summary>
    /// Keyed by the Language enum's numeric value; a language missing from this table is shown with
    /// an empty name.
    /// </summary>
    protected readonly Dictionary<int, string> Languages = new Dictionary<int, string>()
    {
      {
        1,
        "English"
      },
      {
        3,
        "Deutsch"
      },
      {
        5,
        "Español"
      },
      {
        4,
        "Français"
      },
      {
        6,
        "Italiano"
      },
      {
        2,
        "Русский"
      },
      {
        7,
        "Português"
      },
      {
        8,
        "中文"
      },
      {
        9,
        "한국어"
      },
      {
        10,
        "日本語"
      },
      {
        11,
        "漢語"
      },
      {
        12,
        "Japanese"
      }
    };
    public readonly BoolProperty ItemSelected = new BoolProperty();
    public readonly StringProperty Language = new StringProperty();
    public readonly IntProperty LanguageIndex = new IntProperty();
    public readonly BoolProperty IsBanned = new BoolProperty();
    public Action<Language> OnItemClick;

    public Language LanguageValue { get; private set; }

    public void Set( LanguageListItemContext.State state )
    {
      string languageName;
      if (!this.Languages.TryGetValue( (int) state.Language, out languageName ))
        languageName = string.Empty;
      this.Language.Set( languageName );
      this.ItemSelected.Set( state.Selected );
      this.LanguageIndex.Set( (int) state.Language );
      this.LanguageValue = state.Language;
      this.IsBanned.Set( state.Banned );
      this.OnItemClick = state.OnItemClick;
    }

    public void OnClick()
    {
      // Without a callback, a click does nothing and the row stays unselected. Only this row's
      // flag is set here, and other rows are not touched.
      if (this.OnItemClick == null)
        return;
      this.ItemSelected.Set( true );
      this.OnItemClick( this.LanguageValue );
    }

    public class State
    {
      public Language Language;
      public bool Selected;
      public bool Banned;
      public Action<Language> OnItemClick;
    }
  }
}
