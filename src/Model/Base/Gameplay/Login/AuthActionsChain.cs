/*
 * Runs a list of device auth actions one at a time through a processor, which reports back by
 * calling Next. Each Next records the result and starts the following action. After the last
 * action, the chain saves processor state and fires the ok callback. Extend splices in actions to
 * run next, and Break ends the chain early, restoring or saving state before the break callback.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Login
{
	public class AuthActionsChain
	{
		private readonly IAuthActionsProcessor _processor;
		/// <summary>
		/// Held by reference, so Extend also changes the caller's list.
		/// </summary>
		private readonly List<DeviceAuthAction> _actions;
		private readonly List<DeviceAuthActionResult> _results;
		private Action<AuthActionsChain> _okCallback;
		private Action<AuthActionsChain> _breakCallback;
		/// <summary>
		/// Index of the next action to start; it equals the action count once all have started.
		/// </summary>
		private int _currentActionIndex;
		private bool _done;
		private bool _break;

		public AuthActionsChain(IAuthActionsProcessor processor, List<DeviceAuthAction> actions)
		{
			if (processor == null)
			{
				throw new ArgumentNullException("processor");
			}
			if (actions == null || actions.Count == 0)
			{
				throw new ArgumentException("actions");
			}
			_actions = actions;
			_processor = processor;
			_results = new List<DeviceAuthActionResult>();
		}

		public List<DeviceAuthActionResult> Results
		{
			get
			{
				// Results are readable only after the chain ends, either by completion or by
				// Break.
				if (!_done)
				{
					throw new InvalidOperationException("This result not done yet!");
				}
				return _results;
			}
		}

		public bool IsBreak
		{
			get
			{
				return _break;
			}
		}

		public AuthActionsChain SetOnOk(Action<AuthActionsChain> callback)
		{
			if (_okCallback != null)
			{
				throw new InvalidOperationException("Callback already set");
			}
			_okCallback = callback;
			return this;
		}

		public AuthActionsChain SetOnBreak(Action<AuthActionsChain> callback)
		{
			if (_breakCallback != null)
			{
				throw new InvalidOperationException("Callback already set");
			}
			_breakCallback = callback;
			return this;
		}

		public void Next(DeviceAuthActionResult result)
		{
			if (_done)
			{
				throw new InvalidOperationException("This result already done!");
			}
			// A null result, as in the first Next that starts the chain, adds nothing. Example:
			// with two actions, Next(null) starts action 0, Next(r0) starts action 1, and Next(r1)
			// finds index 2 and finishes.
			if (result != null)
			{
				_results.Add(result);
			}
			if (_currentActionIndex == _actions.Count)
			{
				_done = true;
				_processor.SaveState();
				if (_okCallback != null)
				{
					_okCallback(this);
				}
			}
			else
			{
				DeviceAuthAction action = _actions[_currentActionIndex];
				_currentActionIndex++;
				// The processor may call Next again from within Process, so the index is advanced
				// first.
				_processor.Process(action, this);
			}
		}

		public void Extend(List<DeviceAuthAction> actions)
		{
			if (_done)
			{
				throw new InvalidOperationException("This result already done!");
			}
			if (actions == null || actions.Count == 0)
			{
				return;
			}
			// Inserted at the current index, so the new actions run before the remaining ones.
			_actions.InsertRange(_currentActionIndex, actions);
		}

		public void Break(bool restore)
		{
			if (_done)
			{
				throw new InvalidOperationException("This result already done!");
			}
			_done = true;
			_break = true;
			if (restore)
			{
				_processor.RestoreState();
			}
			else
			{
				_processor.SaveState();
			}
			if (_breakCallback != null)
			{
				_breakCallback(this);
			}
		}
	}
}
