/*
 * Command that uploads the client log records the log service hands out, together with device id,
 * device info, the skipped record count and the first record. The logs are acquired in the
 * constructor. After the call ends they are released with true on success and false on a fault,
 * and only when the acquisition returned something.
 */
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.LogServer;
using Json;

using System.Collections.Generic;

namespace Assets.Model.Base.Common.Logging
{
	public class SendLogsCmd : LogCmd<SendLogsCmd.Input, Void>
	{
		private readonly bool _logsAcquired;
		
		public SendLogsCmd()
		{
			// AcquireLogs may return null; the flag makes sure Release is called only for an
			// acquisition that actually happened.
			var logs = AppModel.LogService.AcquireLogs();
			_logsAcquired = logs != null;

			const string method = "SendLogs";
			var input = new Input
			{
				DeviceId = AppModel.Auth.ClientData.ClientGuid,
				DeviceInfo = AppModel.Settings.Device,
				RecordsSkipped = AppModel.LogService.RecordsSkipped,
				RecordFirst = AppModel.LogService.RecordFirst,
				Records = logs
			};
			Init(method, input);
		}

		protected override bool OnStarting()
		{
			// Returns true when nothing was acquired or logging is disabled in settings; LogCmd
			// decides what that result means.
			return !_logsAcquired || !AppModel.Settings.LogService.IsEnabled;
		}
		
		protected override void OnOk(Void result)
		{
			if (!_logsAcquired)
				return;
			AppModel.LogService.Release(true);
		}

		protected override void OnError(FaultDto dto)
		{
			if (!_logsAcquired)
				return;
			AppModel.LogService.Release(false);
		}
		
		public class Input
		{
			[JsonAttribute("i")]
			public string DeviceId;
			[JsonAttribute("s")]
			public DeviceData DeviceInfo;
			[JsonAttribute("g")]
			public ClientLogRecord RecordFirst;
			[JsonAttribute("r")]
			public int RecordsSkipped;
			[JsonAttribute("d")]
			public List<ClientLogRecord> Records;
		}
	}
}
