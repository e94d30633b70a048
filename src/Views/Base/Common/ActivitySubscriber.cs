/*
 * Relays Unity's OnEnable and OnDisable callbacks to subscribers through two events. The backing
 * delegates start as empty lambdas, so they can be invoked without null checks even when no one
 * has subscribed.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common {
	public class ActivitySubscriber : MonoBehaviour {
		public event Action OnEnabled {
			add { _onEnabled += value; }
			remove { _onEnabled -= value; }
		}

		public event Action OnDisabled {
			add { _onDisabled += value; }
			remove { _onDisabled -= value; }
		}

		private Action _onEnabled = () => { };
		private Action _onDisabled = () => { };

		public void OnEnable() {
			_onEnabled();
		}

		public void OnDisable() {
			_onDisabled();
		}
	}
}
