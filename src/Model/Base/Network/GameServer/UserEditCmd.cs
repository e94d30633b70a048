/*
 * Base for commands that edit local user state around a server call, run through a queue that lets
 * one edit run while at most one more waits. Execute hands the command to UserEditCmdQueue, which
 * calls back ExecuteImpl. OnStarting validates and pre-applies the edit, OnOkPartial or OnOkFull
 * applies the server output and starts the waiting command, and OnError undoes the running edit
 * and cancels the waiting one. UndoImpl and CancelImpl are the hooks the queue uses to roll back a
 * command or drop one that never ran.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer
{
	public abstract class UserEditCmd<TIn, TOut> : UserCmd<TIn, TOut>, IUserEditCmdQueueable
	{
		/// <summary>
		/// Set only by BlockUi; the queue reads it to choose between a full UI block and blocking
		/// clickers only.
		/// </summary>
		private bool _isUiBlocker;

		protected UserEditCmd()
		{
		}

		bool IUserEditCmdQueueable.IsUiBlocker
		{
			get { return _isUiBlocker; }
		}

		void IUserEditCmdQueueable.ExecuteImpl()
		{
			ExecuteImpl();
		}

		void IUserEditCmdQueueable.UndoImpl()
		{
			var user = UserEditContext.Current;
			Normalizer.SetMode(user, NormalizationMode.Full, true);
			// A true result from Undo asks for a full refresh; the default Undo returns false, so
			// subclasses without undo logic never trigger one.
			if (Undo(user, Request.Value))
			{
				AppModel.ServerRequestResponse.SetFullRefresh();
			}
		}

		void IUserEditCmdQueueable.CancelImpl()
		{
			Notifier.OnCancelled();
		}

		public UserEditCmd<TIn, TOut> BlockUi()
		{
			_isUiBlocker = true;
			return this;
		}

		public UserEditCmd<TIn, TOut> IfCancelled(Action handler)
		{
			return IfCancelled(_ => handler());
		}

		public UserEditCmd<TIn, TOut> IfCancelled(Action<IGameCmd> handler)
		{
			Notifier.SetOnCancelled(handler);
			return this;
		}

		public UserEditCmd<TIn, TOut> IfCancelledOrError(Action handler)
		{
			return IfCancelledOrError(_ => handler());
		}

		/// <summary>
		/// Registers one handler for both outcomes; the notifier accepts each handler only once, so
		/// combining this with IfCancelled throws InvalidOperationException.
		/// </summary>
		public UserEditCmd<TIn, TOut> IfCancelledOrError(Action<IGameCmd> handler)
		{
			Notifier.SetOnCancelled(handler);
			Notifier.SetOnError(handler);
			return this;
		}

		protected virtual void Validate(UserReadContext user, TIn input) {}
		protected virtual void PreEdit(UserEditContext user, TIn input) {}
		protected virtual void Edit(UserEditContext user, TIn input, TOut output) {}
		protected virtual void EditOnFullUserRefresh(UserEditContext user, TIn input, TOut output) {}
		protected virtual bool Undo(UserEditContext user, TIn input) { return false; }

		protected virtual void HandleError(FaultDto faultDto)
		{
			base.OnError(faultDto);
		}

		public sealed override void Execute()
		{
			using (AppModel.EditUserOrUseCurrent())
			{
				UserEditCmdQueue.ExecuteCommand(this);
			}
		}

		protected sealed override bool OnStarting()
		{
			var user = UserEditContext.Current;
			try
			{
				Validate(user, Request.Value);
				PreEdit(user, Request.Value);
				Normalizer.SetMode(user, NormalizationMode.Light, true);
			}
			catch (Exception)
			{
				// A failed validation or pre-edit also drops the waiting command, and the
				// exception still propagates to the caller.
				UserEditCmdQueue.CancelCommands();
				throw;
			}

			return false;
		}

		protected sealed override void OnOkFull(TOut output)
		{
			using (var user = AppModel.EditUser())
			{
				Normalizer.SetMode(user, NormalizationMode.Full, false);
				EditOnFullUserRefresh(user, Request.Value, output);
				UserEditCmdQueue.ExecutePendingCommand();
			}
		}

		protected sealed override void OnOkPartial(TOut output)
		{
			using (var user = AppModel.EditUser())
			{
				Normalizer.SetMode(user, NormalizationMode.Full, true);
				Edit(user, Request.Value, output);
				UserEditCmdQueue.ExecutePendingCommand();
			}
		}

		protected sealed override void OnError(FaultDto faultDto)
		{
			using (AppModel.EditUserOrUseCurrent())
			{
				UserEditCmdQueue.UndoCommands();
				HandleError(faultDto);
			}
		}

		protected virtual void ExecuteImpl()
		{
			base.Execute();
		}
	}
}
