/*
 * Switches the objects in Targets by the int or bool property found at Path. The target whose
 * position equals the current value is activated and all others are deactivated, or the reverse
 * when Inverse is set. A bool counts as index 1 when true and 0 when false.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
	public class ActivityManagerBinding : Binding
	{
		public List<GameObject> Targets;
		
		public bool Inverse;

		private Property<int> _index;
		private Property<bool> _boolValue;

		private GameObject _activatedGameObject;

		protected override void Bind()
		{
			var property = FindProperty(Path);
			// The int property is tried first. If neither type matches, no change handler is
			// attached.
			if (!property.TryGetProperty(out _index) &&
				!property.TryGetProperty(out _boolValue))return;

			property.OnChange += OnChange;
		}

		protected override void Unbind()
		{
			_activatedGameObject = null;

			this.Unsubscribe(ref _index);
			this.Unsubscribe(ref _boolValue);
		}

		protected override void OnChange()
		{
			if (Targets == null || Targets.Count == 0) return;

			var currentIndex = GetCurrentIndex();
			// An index outside the list matches no target, so with Inverse off every target is
			// deactivated.
			for(var i = 0; i < Targets.Count; i++)
			{	
				ApplyValue(Targets[i], i == currentIndex);
			}

			// Cleared after each pass so the next change starts fresh.
			_activatedGameObject = null;

			base.OnChange();
		}

		private void ApplyValue(GameObject go, bool value)
		{
			// Skips missing targets, and any object already activated earlier in this pass. If the
			// same object appears twice, a later entry therefore cannot deactivate it again.
			if (!go || go.Equals(_activatedGameObject)) return;

			var vlaue = Inverse ? !value : value;
			if (vlaue) _activatedGameObject = go;
			go.SetActive(vlaue);
		}

		protected int GetCurrentIndex()
		{
			var value = 0;
			if (_index != null)
			{
				value = _index.Value;
			}
			else if (_boolValue != null)
			{
				value = _boolValue.Value ? 1 : 0;
			}

			return value;
		}
	}
}
