/*
 * Reads the device's network state as a command whose result goes in Dto. The read runs through
 * the main-thread dispatcher, and any failure gives NetworkState.Error. OnOk and then OnFinished
 * are raised in either case.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer;
using Assets.Dependencies.Helpers;

namespace Assets.Model.Base.Common.Logging.NetworkErrors
{
    public class GetNetworkStateCmd : WrapperCmd<NetworkState>
    {
        public GetNetworkStateCmd() : base("GetNetworkState")
        {

        }

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            Notifier.OnStarting();

            // Execute may return before the state is read; the result and both notifications come
            // from this callback.
            AppModel.MainThread.DispatchOrEnqueue("GetNetworkStateCmd.GetNetworkState", () =>
            {
                try
                {
                    Dto = DeviceManager.GetNetworkState();
                }
                catch (Exception e)
                {
                    Log.Error("GetNetworkState() exception", e);
                    Dto = NetworkState.Error;
                }

                Notifier.OnOk();
                Notifier.OnFinished();
            });
        }
    }
}
