using System;
using System.Linq;
using System.Collections.Generic;
using Json;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Gameplay.Locations.Notes;
using System.Threading;

namespace Assets.Model.Base.Gameplay.Locations
{
	// cmd получает локации с разных сегментов и обновляет их
	public class GetOwnLocationsCmd : WrapperCmd
	{
		/// <summary>
		/// Ids must be non-null. The constructor rejects null.
		/// </summary>
		private readonly ICollection<long> _ids;
		/// <summary>
		/// Set to 1 atomically on the first Execute, so a second Execute throws instead of running
		/// again.
		/// </summary>
		private int _executing;
		/// <summary>
		/// Counts segment requests still running. The request that brings it to zero does the
		/// finishing work.
		/// </summary>
		private int _activeSegmentCommands;

		public GetOwnLocationsCmd (ICollection<long> ids) : base("GetOwnLocationsCmd")
		{
			if (ids == null)
				throw new ArgumentNullException ("ids");

			_ids = ids;
		}

		public override void Execute ()
		{
			if (Interlocked.CompareExchange (ref _executing, 1, 0) != 0)
				throw new System.InvalidOperationException (string.Empty);

			Notifier.OnStarting ();

			// если запрашивать не чего, то команда закончила работу
			if (_ids == null || _ids.Count == 0) {
				Notifier.OnOk ();
				Notifier.OnFinished ();
				return;
			}

			// Ids are grouped by server segment so that one request goes to each segment.
			var idsBySegment = AppModel.LocationNotes.GetLocationIdsBySegment (_ids);
			if (idsBySegment == null || idsBySegment.Count == 0) {
				// если в кеше ничего нет, то дополнительные команды по запросу информации по ним не выполнялись
				_activeSegmentCommands = 0;
				Notifier.OnOk ();
				Notifier.OnFinished ();
				return;
			}

			var locations = new List<Location> (); // место куда адовые команды приносят свои дары

			// необходимо отправить запрос те локации, которые не содержатся в кеше (идентификаторы уже сгруппированны по сегментам)
			var commands = new List<IHttpCmd> ();
			foreach (var kvp in idsBySegment) {
				var cmd = new GetOwnLocationsFromSegmentCmd (kvp.Value, kvp.Key)
					.SwitchNotifierToSyncMode ()
					.IfOk (segmentCmd => {
				// Callbacks from different segments may run concurrently, so the shared list and
				// FaultDto are guarded by this lock.
				lock (locations) {
							var output = ((GetOwnLocationsFromSegmentCmd)segmentCmd).Response.Dto;
							locations.AddRange (output.Locations);
						}		
					})
					.IfError (segmentCmd => {
				lock (locations) {
							// Only the first error is kept. Later faults are ignored.
							if (FaultDto == null)
								FaultDto = segmentCmd.Response.FaultDto;
						}
					})
					.IfFinished (c => {
						// Only the last segment to finish reaches this block. It happens whether
						// segments succeeded or failed, so partial results are still stored.
						if (Interlocked.Decrement (ref _activeSegmentCommands) == 0) {
							using (var userEdit = AppModel.EditUser ()) {
								userEdit.Locations.UpdateLocations (locations);
							}
					
							// When notes must be loaded, the notes command finishes this command
							// instead.
							if (TryGetNotes (locations))
								return;

							FinishCommand ();
						}
					});
				commands.Add (cmd);
			}

			// Set before any request starts. If it were set after, an early finish could decrement
			// from 0 and never trigger the finishing block.
			_activeSegmentCommands = commands.Count;

			// все такски выполняются паралельно, но контекст выполнения команды сохраняется
			foreach (var cmd in commands) {
				cmd.Execute ();
			}
		}

		/// <summary>
		/// Returns false when no note request was started, so the caller must finish the command
		/// itself.
		/// </summary>
		private bool TryGetNotes (List<Location> locations)
		{
			var notes = GetUnknownLocationIds (locations);
			if (notes == null || notes.Count == 0)
				return false;

			// выполняем дополнительный запрос на получение заметок
			var notesCmd = new GetLocationNotesCmd (notes);
			notesCmd
				.IfError (cmd => {
					if (FaultDto == null)
						FaultDto = cmd.Response.FaultDto;
				})
				.IfFinished (c => {
					FinishCommand ();
				})
				.Execute ();

			return true;
		}

		//возвращает список идентификаторов, информация по которым ещё не загружена
		public List<long> GetUnknownLocationIds (List<Location> locations)
		{
			// A HashSet keeps each tower id once, even when it appears in several transfers.
			var result = new HashSet<long> ();
			foreach (var location in locations) {
				if (location.GameData.TowerData == null)
					continue;
				var history = location.GameData.TowerData.AntigenTransferHistory;
				if (history == null)
					continue;

				foreach (var transfer in history) {
					AddLocationNote (result, transfer.SourceTowerId);
					AddLocationNote (result, transfer.TargetTowerId);
				}
			}

			return (result.Count == 0) ? null : result.ToList ();
		}

		// добавляет еще не загруженную локацию
		public void AddLocationNote (HashSet<long> ids, long id)
		{
			if (!AppModel.LocationNotes.Contains (id)) {
				ids.Add (id);
			}
		}

		/// <summary>
		/// Reports Ok only if no segment or note request failed. OnFinished is always raised last.
		/// </summary>
		private void FinishCommand ()
		{
			if (FaultDto == null)
				Notifier.OnOk ();
			else
				Notifier.OnError ();
			
			Notifier.OnFinished ();
		}
	}

	// cmd получает локации в конкретном сегменте
	public class GetOwnLocationsFromSegmentCmd : GameCmd<GetOwnLocationsFromSegmentCmd.Input, GetOwnLocationsFromSegmentCmd.Output>
	{
		/// <summary>
		/// Sends the ids to the given segment.
		/// </summary>
		public GetOwnLocationsFromSegmentCmd (List<long> ids, int segmentId)
		{
			Init ("GetOwnLocations", new Input () {
				LocationIds = ids
			}).SetSegment (segmentId);
		}

		protected override void OnOk (Output result)
		{
			// Notes about occupying players are cached before the parent command sees the
			// locations.
			AppModel.UserNotes.Update (result.UserNotes);
		}

		public class Input
		{
			[JsonAttribute ("l")]
			public List<long> LocationIds;

		}

		public class Output
		{
			[JsonAttribute ("l")]
			public List<Location> Locations;

			//заметки об игроках, захвативших клетки
			[JsonAttribute ("u")]
			public List<UserNote> UserNotes;
		}
	}
}
