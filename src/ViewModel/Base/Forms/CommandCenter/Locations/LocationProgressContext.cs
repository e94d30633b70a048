/*
 * Tracks the collection progress of a mine location: how much has been gathered against the buffer
 * limit, the time left until the next and the maximum collection, and the time until the mine
 * stops. Set with a Location computes a state from the user's location data, sets
 * AvailableToCollect from it, and fills every display property right away. Set with a LocationNote
 * only stores the note, so for notes only StopTime is produced, and only by refreshes. Once
 * subscribed, RefreshOnNormalized runs on normalized ticks; for a real location it redoes the full
 * update and stops those ticks when the maximum collection time has been reached or the stop time
 * runs out.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class LocationProgressContext : RefreshableContext
	{

		public readonly StringProperty AvailableResources = new StringProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty MaxCollectionTime = new StringProperty();
		public readonly StringProperty NextCollectionTime = new StringProperty();
		public readonly BoolProperty AvailableToCollect = new BoolProperty();
		public readonly StringProperty StopTime = new StringProperty();

		private bool _stopCollection;

		private Location _location;
		private LocationNote _locationNote;
		private State _state;



		/// <summary>
		/// FullUpdate maps each state to AvailableToCollect: only InProgressAvailable enables
		/// collecting.
		/// </summary>
		private enum State
		{
			InProgressUnavailable,
			InProgressAvailable,
			Full,
			Empty
		}


		public void Set(UserReadContext user, Location location)
		{
			_location = location;
			UpdateState(user, location);
			FullUpdate(user, location);
		}


		public void Set(LocationNote locationNote)
		{
			_locationNote = locationNote;
		}


		/// <summary>
		/// Normalized refreshes are only turned on once a Location or a LocationNote has been
		/// given.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			if (_location != null || _locationNote != null)
			{
				Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Starts at zero, so StopTime shows "0" when neither a location nor a note is set.
			TimeSpan? duration = new TimeSpan();
			if (_location != null)
			{
				duration = user.Locations.GetLeftMineStopTime(_location);
				if (user.Locations.CheckLastMaxCollectionTime(_location)
				    || !CheckDuration(duration))
				{
					UpdateState(user, _location);
					FullUpdate(user, _location);
					Subscriber.DisableOnNormalized();
				}
				// The simple update runs on every tick, including the tick right after a full
				// update.
				SimpleUpdate(user, _location);
			}
			else if (_locationNote != null)
			{
				duration = AppModel.LocationNotes.GetLeftMineStopTime(_locationNote);
			}
			StopTime.Set(ValidateTime(duration));
		}

		void FullUpdate(UserReadContext user, Location location)
		{
			switch (_state)
			{
				case State.InProgressUnavailable:
					_stopCollection = false;
					AvailableToCollect.Set(false);
					break;
				case State.InProgressAvailable:
					_stopCollection = false;
					AvailableToCollect.Set(true);
					break;
				case State.Full:
					_stopCollection = true;
					AvailableToCollect.Set(false);
					break;
				case State.Empty:
					_stopCollection = true;
					AvailableToCollect.Set(false);
			    	break;
			}
			Console.WriteLine(_stopCollection);
			SimpleUpdate(user, location);
		}

		void SimpleUpdate(UserReadContext user, Location location)
		{
			
			var maxCollectionTime = user.Locations.GetMineLeftMaxCollectionTime(location);
			MaxCollectionTime.Set(ValidateTime(maxCollectionTime));

			var nextCollectionTime = user.Locations.GetMineLeftNextCollectionTime(location);
			NextCollectionTime.Set(SetNextCollectionTime(nextCollectionTime));
			
			var resourceCollected = Math.Ceiling(user.Locations.GetMineResourceCollected(location));
			var resourceResourceLimit = Math.Ceiling(location.GameData.MineData.CollectedResourceLimit);
			
			// Both values are rounded up, so 12.2 collected out of a 100 limit is shown as
			// "13/100".
			AvailableResources.Set(resourceCollected + "/" + resourceResourceLimit);
			// The model returns a percentage, and the bar takes a 0 to 1 fraction: 75 becomes
			// 0.75.
			Progress.Set((float)(user.Locations.GetMineResourceBufferFilledPercent(location)) / 100f);
		}

		void UpdateState(UserReadContext user, Location location)
		{
			if (user.Locations.CheckLastMaxCollectionTime(location))
			{
				_state = State.Full;
			}
			if (CheckDuration(user.Locations.GetLeftMineStopTime(location)))
			{
				_state = State.Empty;					
			}
			// The stored state comes from this check: InProgressUnavailable while time remains
			// until the next collection, and InProgressAvailable otherwise.
			_state = CheckDuration(user.Locations.GetMineLeftNextCollectionTime(location))
			         	? State.InProgressUnavailable
			         	: State.InProgressAvailable;
			Log.Info("New State = " + _state);
		}

		/// <summary>
		/// A null or non-positive duration is shown as "0"; anything else gets the full date-time
		/// format.
		/// </summary>
		string ValidateTime(TimeSpan? val)
		{
		    return (!val.HasValue || !CheckDuration(val))
		               ? "0"
		               : FormatHelper.GetDateTimeString((TimeSpan) val, DateFormatModes.Full, false, false, false, false);
		}


		string SetNextCollectionTime(TimeSpan? val)
		{
			// When the wait is over, the localized collect-resources label is shown in place of a
			// time.
			return (!val.HasValue || !CheckDuration(val))
					   ? Localizer.Instance.Localize("forms-commandCenter-locationsButtonCollectResources")
					   : FormatHelper.GetDateTimeString((TimeSpan)val, DateFormatModes.Full, false, false, false, false);
		}

		/// <summary>
		/// Only the seconds, minutes, hours and days components are checked, so 0.5 seconds counts
		/// as no time left, and negative spans have negative components and also give false.
		/// </summary>
		bool CheckDuration(TimeSpan? val)
		{
			return (val != null) &&
				   (val.Value.Seconds > 0
					|| val.Value.Minutes > 0
					|| val.Value.Hours > 0
					|| val.Value.Days > 0);
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}	
}
