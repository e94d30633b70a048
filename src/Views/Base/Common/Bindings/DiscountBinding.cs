/*
 * Writes a discount type id to the int property at Path whenever the tab selection changes. The
 * selected index picks an entry from DiscountType; an index past the list's end writes -1, and a
 * negative index writes nothing. With two entries, selecting 1 writes the second id and selecting
 * 3 writes -1.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings {
public class DiscountBinding : Core.Binding {
	[SerializeField]
	public List<StaticDiscountTypeId> DiscountType;
	public TabManager TabManager;

	protected override void Bind() {
		_discountTypeProperty = FindProperty<int>(Path);
		if (TabManager != null)
			TabManager.OnSelectedIndexChanged += OnChange;
	}

	protected override void Unbind() {
		_discountTypeProperty = null;
		if (TabManager != null)
			TabManager.OnSelectedIndexChanged -= OnChange;
	}

	protected override void OnChange() {
		if (_discountTypeProperty == null || TabManager.SelectedIndex < 0) {
			return;
		}
		// Tabs without a listed discount type are reported as -1.
		if (TabManager.SelectedIndex >= DiscountType.Count) {
			_discountTypeProperty.Set(-1);
			return;
		}
		_discountTypeProperty.Set((int)DiscountType[TabManager.SelectedIndex]);
	}

	private Property<int> _discountTypeProperty;
}
}
