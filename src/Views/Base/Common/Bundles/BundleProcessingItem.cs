/*
 * Tracks one bundle download: its locale-resolved name, version and URL, a small state machine,
 * and the asset requests waiting on it. State starts at Loading, may move to Waiting, and ends in
 * Loaded or Failed; an illegal transition is logged and ignored. Requests register through
 * AddReference. Once the bundle is in a final state, TryRaiseReferencesCallbacks fires each
 * request's events and empties the set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Login.Bundles;

namespace Assets.Views.Base.Common.Bundles
{
	public class BundleProcessingItem
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private enum State
		{
			Loading,
			Waiting,
			Loaded,
			Failed
		}

		private State _state;

		/// <summary>
		/// A HashSet, so a request added twice still has its events raised only once per flush.
		/// </summary>
		private readonly HashSet<BundleObjectItem> _references = new HashSet<BundleObjectItem>();

		/// <summary>
		/// Bundle constant information.
		/// </summary>
		public Bundle Bundle { get; private set; }

		/// <summary>
		/// Bundle version, depends on locale.
		/// </summary>
		public int FinalVersion { get; private set; }

		/// <summary>
		/// Bundle name, depends on locale.
		/// </summary>
		public string FinalName { get; private set; }

		/// <summary>
		/// Local bundle quee load times.
		/// </summary>
		public int Attempts;

		/// <summary>
		/// Bundle direct url on bundle server.
		/// </summary>
		public string Url { get; private set; }

		public bool IsLoading()
		{
			return _state == State.Loading;
		}

		public bool IsWaitng()
		{
			return _state == State.Waiting;
		}


		public bool IsLoaded()
		{
			return _state == State.Loaded;
		}

		public bool IsFailed()
		{
			return _state == State.Failed;
		}

		public void SetWaitng()
		{
			if (_state != State.Loading)
			{
				Log.ErrorFormat("Processing item: invalid item state {0}, SetWaitng() expected Loading", _state);
				return;
			}

			_state = State.Waiting;
		}

		public void SetLoaded()
		{
			if (_state != State.Loading && _state != State.Waiting)
			{
				Log.ErrorFormat("Processing item: invalid item state {0}, SetLoaded() expected Loading or Waiting", _state);
				return;
			}

			_state = State.Loaded;
		}

		public void SetFailed()
		{
			if (_state != State.Loading && _state != State.Waiting)
			{
				Log.ErrorFormat("Processing item: invalid item state {0}, SetFailed() expected Loading or Waiting", _state);
				return;
			}

			_state = State.Failed;
		}

		public void AddReference(BundleObjectItem item)
		{
			_references.Add(item);
		}

		public void RemoveReference(BundleObjectItem item)
		{
			_references.Remove(item);
		}

		/// <summary>
		/// True while any registered request still has an OnError or OnLoaded handler attached.
		/// </summary>
		public bool GetHasActiveReferences()
		{
			foreach (var reference in _references)
				if (reference.HasSubscribers)
					return true;

			return false;
		}

		public void TryRaiseReferencesCallbacks()
		{
			// Nothing fires until the bundle is Loaded or Failed; after firing, all references are
			// dropped, so each registered request is notified once.
			if (IsWaitng() || IsLoading())
			{
				return;
			}

			foreach (var reference in _references)
				reference.RaiseEvents();

			_references.Clear();
		}

		public BundleProcessingItem(Manifest manifest, Bundle bundle, string localePrefix)
		{
			Bundle = bundle;
			FinalVersion = bundle.Version;
			FinalName = bundle.Name;
			_state = State.Loading;

			// A locale applies only with a non-empty prefix and a non-empty locale list; otherwise
			// the bundle's own name and version stand. A prefix that matches no entry, even
			// ignoring case, throws.
			if (!string.IsNullOrEmpty(localePrefix)
				&& Bundle.Locales != null
				&& Bundle.Locales.Count > 0)
			{
				var localeIndex = Bundle.Locales.FindIndex(item => string.Equals(localePrefix, item.Locale, StringComparison.OrdinalIgnoreCase));

				if (localeIndex == -1)
					throw new ArgumentException("localePrefix");

				var locale = Bundle.Locales[localeIndex];

				FinalVersion = locale.Version;
				// Uses the entry's own spelling: bundle "ui" with entry "EN" at version 7 and
				// prefix "en" gives FinalName "ui_EN" and FinalVersion 7.
				FinalName = string.Format("{0}_{1}", bundle.Name, locale.Locale);
			}

			var platform = manifest.UrlSuffix;
			var file = FinalName + "." + platform + ".unity3d";

			// Continuing the example, the URL is BundlesUrl + "/7/ui_EN." + UrlSuffix +
			// ".unity3d".
			Url = manifest.BundlesUrl + "/" + FinalVersion + "/" + file;
		}

		public override string ToString()
		{
			return Bundle.ToString();
		}
	}
}
