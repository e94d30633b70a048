using System;
using System.Threading;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Action runs on a thread-pool thread, so subclasses must dispatch UI and settings work to the
    /// main thread themselves.
    /// </summary>
    public abstract class BaseKayakoCmd : WrapperCmd
    {
        protected BaseKayakoCmd(string commandName) : base(commandName)
        {
        }

        protected abstract void Action();

        protected virtual void OnError(Assets.Model.Base.Network.GameServer.Dto.FaultDto dto) { }

        public override void Execute()
        {
            Notifier.OnStarting();
            ThreadPool.QueueUserWorkItem(Start);
        }

        /// <summary>
        /// Both paths end with OnFinished; on failure FaultDto is set and OnError runs before
        /// Notifier.OnError.
        /// </summary>
        private void Start(object state)
        {
            try
            {
                Action();
                Notifier.OnOk();
                Notifier.OnFinished();
            }
            catch (Exception ex)
            {
                FaultDto = new Assets.Model.Base.Network.GameServer.Dto.FaultDto(ex);
                OnError(FaultDto);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }
    }
}
