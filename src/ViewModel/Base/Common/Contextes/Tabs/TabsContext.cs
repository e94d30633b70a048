/*
 * Holds a fixed list of child contexts as tabs and keeps only the tab at the active index enabled,
 * or none while the index is -1. The index lives in the TabIndex property, whose change handler is
 * OnChange. OnChange updates _activeTabIndex and raises the change events. It then calls
 * SetActivity, which enables the active tab, runs that tab's optional callback and disables the
 * rest. EnableChildren and DisableChildren act on the active tab alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
  public class TabsContext : SimpleContext, IEnumerable<IContext>
  {
    /// <summary>
    /// Index value meaning no tab is selected; the indexer maps it to null, so nothing gets
    /// enabled.
    /// </summary>
    private const int Hide = -1;
    
    private readonly IContext[] _contextsList;
    /// <summary>
    /// Per-tab callbacks parallel to _contextsList, each run right after its tab is enabled; null
    /// slots are skipped, and with the IContext constructor every slot starts null.
    /// </summary>
    private readonly Action[] _onEnabled;

    protected readonly IntProperty TabIndex = new IntProperty(Hide);
    private int _activeTabIndex = Hide;

    public TabsContext(params IContext[] tabItems)
    {
      TabIndex.OnChange += OnChange;

      _contextsList = tabItems;
      _onEnabled = new Action[tabItems.Length];
    }

    public TabsContext(params TabItem[] tabItems)
    {
      TabIndex.OnChange += OnChange;

      _contextsList = new IContext[tabItems.Length];
      _onEnabled = new Action[tabItems.Length];

      for (var i = 0; i < tabItems.Length; i++)
      {
        var tabItem = tabItems[i];
        _contextsList[i] = tabItem.Context;
        _onEnabled[i] = tabItem.OnEnabled;
      }
    }

    public event Action OnTabIndexChangeByUser;
    public event Action OnTabIndexChange;

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public int Count
    {
      get { return _contextsList != null ? _contextsList.Length : 0; }
    }

    public int Index
    {
      get { return _activeTabIndex; }
      // _activeTabIndex is written before Set, so OnChange finds it already equal and raises only
      // OnTabIndexChange, not OnTabIndexChangeByUser.
      set { TabIndex.Set(_activeTabIndex = value); }
    }

    /// <summary>
    /// Returns this so calls can chain; a null context or one not in the list leaves the callbacks
    /// unchanged.
    /// </summary>
    public TabsContext SetCallback(IContext targetCx, Action onEnabled)
    {
      var index = GetIndex(targetCx);
      if (index >= 0)
      {
        _onEnabled[index] = onEnabled;
      }
      return this;
    }

    public IContext this[int index]
    {
      get
      {
        if (index < 0 || index >= _contextsList.Length)
          return null;
        return _contextsList[index];
      }
    }

    public IEnumerator<IContext> GetEnumerator()
    {
      return ((IEnumerable<IContext>) _contextsList).GetEnumerator();
    }

    protected override void EnableChildren()
    {
      var item = this[_activeTabIndex];
      if (item != null)
      {
        item.Enable();
      }
    }

    protected override void DisableChildren()
    {
      var item = this[_activeTabIndex];
      if (item != null)
      {
        item.Disable();
      }
    }

    protected void SetTabState(IContext item)
    {
      var index = GetIndex(item);
      if (index >= 0 && _onEnabled[index] != null)
      {
        _onEnabled[index]();
      }
    }

    protected virtual void OnChange()
    {
      // Differs only when TabIndex was changed directly rather than through Index.
      if (_activeTabIndex != TabIndex)
      {
        _activeTabIndex = TabIndex;
        if (OnTabIndexChangeByUser != null)
        {
          OnTabIndexChangeByUser();
        }
      }
      if (OnTabIndexChange != null)
      {
        OnTabIndexChange();
      }
      SetActivity();
    }

    protected virtual void SetActivity()
    {
      // For three tabs and index 1, tab 0 is disabled, tab 1 is enabled and its callback runs, and
      // tab 2 is disabled; null entries are skipped.
      for (var i = 0; i < _contextsList.Length; i++)
      {
        var item = _contextsList[i];
        if (item == null)
        {
          continue;
        }
        if (i == _activeTabIndex)
        {
          item.Enable();
          SetTabState(item);
        }
        else
        {
          item.Disable();
        }
      }
    }

    /// <summary>
    /// Returns the first position whose entry equals the context, or -1 for null or no match, so
    /// with duplicate entries the first slot's callback is the one used.
    /// </summary>
    private int GetIndex(IContext context)
    {
      if (context == null)
        return Hide;
      for (var i = 0; i < _contextsList.Length; i++)
      {
        if (context.Equals(_contextsList[i]))
        {
          return i;
        }
      }
      return Hide;
    }
  }
}
