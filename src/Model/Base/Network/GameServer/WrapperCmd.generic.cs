/*
 * Base for commands that report their lifecycle through a CmdNotifier but implement Execute
 * themselves, with fluent registration of starting, ok, error and finished handlers. WrapperCmd
 * without a type argument fixes the output to Void.
 */
using System;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.GameServer
{
	public abstract class WrapperCmd : WrapperCmd<Void>
	{
		protected WrapperCmd(string commandName) : base(commandName)
		{
		}
	}

	public abstract class WrapperCmd<TOutput> : ICmd, IHttpCmd
	{
		private readonly string _tag;
		/// <summary>
		/// Protected so subclasses can report lifecycle steps; each If... method below registers
		/// through it and may be used once per handler kind, with a second call throwing
		/// InvalidOperationException.
		/// </summary>
		protected readonly CmdNotifier<WrapperCmd<TOutput>> Notifier;

		public abstract void Execute();

		protected WrapperCmd(string commandName)
		{
			_tag = commandName;
			Notifier = new CmdNotifier<WrapperCmd<TOutput>>(this);
		}

		public FaultDto FaultDto { get; protected set; }

		public TOutput Dto { get; protected set; }

		public virtual void Abort()
		{
			// Aborting is unsupported unless a subclass overrides this.
			throw new NotSupportedException();
		}

		public WrapperCmd<TOutput> IfStarting(Action handler)
		{
			return IfStarting(_ => handler());
		}

		public WrapperCmd<TOutput> IfStarting(Action<WrapperCmd<TOutput>> handler)
		{
			Notifier.SetOnStarting(handler);
			return this;
		}

		public WrapperCmd<TOutput> IfOk(Action handler)
		{
			return IfOk(_ => handler());
		}

		public WrapperCmd<TOutput> IfOk(Action<WrapperCmd<TOutput>> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		public WrapperCmd<TOutput> IfError(Action handler)
		{
			return IfError(_ => handler());
		}

		public WrapperCmd<TOutput> IfError(Action<WrapperCmd<TOutput>> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}

		public WrapperCmd<TOutput> IfFinished(Action handler)
		{
			return IfFinished(_ => handler());
		}

		public WrapperCmd<TOutput> IfFinished(Action<WrapperCmd<TOutput>> handler)
		{
			Notifier.SetOnFinished(handler);
			return this;
		}

		/// <summary>
		/// Makes later callbacks run on whichever thread reports them instead of being queued to
		/// the main thread.
		/// </summary>
		public WrapperCmd<TOutput> SwitchNotifierToSyncMode()
		{
			Notifier.SwitchToSyncMode();
			return this;
		}
		
		public string Tag { get { return _tag; } }
	}
}
