/*
 * Plain data carriers that describe a command error for an error dialog: the message texts, the
 * buttons (Continue by default), a timeout, a callback for the chosen result and a native-popup
 * flag. The auth variant stores its tag and fault directly, while the game-command variant derives
 * both from its command and returns null when the command or its response is missing.
 */
using System;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Network.GameServer.Utils
{
	public class CmdErrorMessage {
		public string MainMessage;
		public string ExceptionMessage;
		public string StepsMessage;
		public string Caption;
		public ErrorType ErrorMessageType;
	}
	
	public abstract class GlobalEventCmdError
	{
		public ErrorDialogResult Buttons = ErrorDialogResult.Continue;

		public CmdErrorMessage Message;

		public int TimeoutMs;

		public Action<ErrorDialogResult> ResultProcessingAction;

		public bool NativePopup;
		
		protected GlobalEventCmdError()
		{
		}
	}
	
	public class GlobalEventAuthCmdError : GlobalEventCmdError
	{
		public string Tag;
		public FaultDto FaultDto;
		
		public GlobalEventAuthCmdError()
		{
		}
	}
	
	public class GlobalEventGameCmdError : GlobalEventCmdError
	{
		public IGameCmd Command;

		public GlobalEventGameCmdError()
		{
		}

		public string Tag {
			get { return Command != null ? Command.Tag : null; }
		}

		public FaultDto FaultDto
		{
			get { return Command != null && Command.Response != null ? Command.Response.FaultDto : null; }
		}
	}
}
