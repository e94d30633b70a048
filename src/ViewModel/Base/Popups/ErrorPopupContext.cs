/*
 * Turns an error state into bindable text properties and a list of button contexts. Set copies the
 * caption, error data, message and error type, then builds one button per result that
 * DialogHelper.FetchButtons extracts from the Buttons value. It also picks a layout id depending
 * on whether the caption is empty. Each button's click closes the popup first and then hands the
 * chosen result to the caller's OnDialogResult callback.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using UnityEngine;

namespace Assets.ViewModel.Base.Popups
{
  public class ErrorPopupContext : PopupContext<ErrorPopupContext.State>
  {
    public class State
    {
      public string Message;
      public string ErrorData;
      public string Caption;
      public ErrorDialogResult Buttons;
      public Action<ErrorDialogResult> OnDialogResult;
      public ErrorType ErrorMessageType;
      public int TimeoutMs;
    }

    /// <summary>
    /// The results returned by FetchButtons for the current state, in the same order as the Buttons
    /// collection.
    /// </summary>
    private ErrorDialogResult[] _currentButtons;

    public readonly Collection<ErrorPopupButtonContext> Buttons = new Collection<ErrorPopupButtonContext>();

    public readonly StringProperty Message = new StringProperty();

    public readonly StringProperty ErrorData = new StringProperty();

    public readonly StringProperty Caption = new StringProperty();

    public readonly IntProperty ErrorTypeId = new IntProperty();

    public readonly IntProperty TextContentTypeId = new IntProperty();

    private enum TextContentType
    {
      WithoutCaption,
      WithCaption
    }

    public ErrorPopupContext()
    {
    }

    protected override void Set()
    {
      Caption.Set(CurrentState.Caption);
      ErrorData.Set(CurrentState.ErrorData);
      Message.Set(CurrentState.Message);
      ErrorTypeId.Set((int)CurrentState.ErrorMessageType);
      SetupButtons(CurrentState.Buttons);
      TextContentTypeId.Set((int)GetTextContentType(CurrentState.Caption));
    }

    private TextContentType GetTextContentType(string captionText)
    {
      // Only an exact empty string selects WithoutCaption; a null caption is not equal to
      // string.Empty, so it selects WithCaption.
      return captionText == string.Empty ? TextContentType.WithoutCaption : TextContentType.WithCaption;
    }

    private void SetupButtons(ErrorDialogResult buttons)
    {
      _currentButtons = DialogHelper.FetchButtons(buttons);

      var buttonsContextesList = new List<ErrorPopupButtonContext>();

      for (var i = 0; i < _currentButtons.Length; i++)
      {
        var dialodResult = _currentButtons[i];
        var context = new ErrorPopupButtonContext();

        // The first fetched button is marked Recommended and all the others are Regular; with
        // three results the states are Recommended, Regular, Regular.
        var buttonState = i == 0 ? ButtonState.Recommended : ButtonState.Regular;

        // Every button receives the same TimeoutMs from the state.
        context.Set(buttonState, dialodResult, CurrentState.TimeoutMs);
        context.OnClick += PerfomDialogResult;

        buttonsContextesList.Add(context);
      }

      // Replaces the whole collection, so buttons from an earlier Set do not remain.
      Buttons.Set(buttonsContextesList);
    }

    private void TryClose()
    {
      Close(true);
    }

    protected void RaiseDialogResultEvent(ErrorDialogResult result)
    {
      // With no callback the result is dropped, though the popup has still been closed.
      if (CurrentState.OnDialogResult != null)
        CurrentState.OnDialogResult(result);
    }

    private void PerfomDialogResult(ErrorDialogResult dialogResult)
    {
      // The close request comes before the callback, so the callback runs after the popup was
      // asked to close.
      TryClose();
      RaiseDialogResultEvent(dialogResult);
    }
  }
}
