/*
 * Shows a native message box whose callback receives the chosen button as a string.
 */
using System;

namespace Assets.ViewModel.Base.Common.Navigation {
	public interface INativeDialogs {
		void ShowMessageBox(string caption, string message, string[] buttons, bool cancellable, Action<string> onClickAction);
	}
}
