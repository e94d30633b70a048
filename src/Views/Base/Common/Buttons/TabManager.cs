using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	/// Controls TabButton behaviours, visibility() and current tab selection. 
	/// Buttons - special component, that indicates tabs opening on click
	/// Tabs - tabs that represents a content
	/// StartTab - a pointer to visible tab on start
	/// </summary>
	[AddComponentMenu("Braredex/UI/Controls/Tab Manager Script")]
	public class TabManager : MonoBehaviour
	{
		/// <summary>
		/// Tab Buttons collection
		/// </summary>
		public List<GameObject> Buttons;

		/// <summary>
		/// Tabs collection
		/// </summary>
		public List<GameObject> Tabs;

		/// <summary>
		/// NonSerialized so the flag starts false on every load and is never saved in the scene.
		/// </summary>
		[NonSerialized]
		private bool _isInited = false;

		/// <summary>
		/// Index of start tab in the current tabs set. 0 by defaut.
		/// </summary>
		public int StartIndex;

		/// <summary>
		/// Index of the current selected tab
		/// </summary>
		[NonSerialized]
		private int _selectedIndex = -1;

		/// <summary>
		/// Selecte tab's gameObject
		/// </summary>
		[NonSerialized]
		private GameObject _selectedTab;

		/// <summary>
		/// Selected tab's button
		/// </summary>
		[NonSerialized]
		private BaseTabButton _selectedButton;

		/// <summary>
		/// Gets or set selected tab index
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// Before Awake a set index only changes the starting tab.
				if (!_isInited)
				{
					StartIndex = value;
					return;
				}

				SelectTabWithIndex(value);
			}
		}

		public event Action OnSelectedIndexChanged;

		void Awake()
		{
			// Every button needs a BoxCollider, otherwise Awake throws; the index is copied so
			// each handler keeps its own value.
			for (var i = 0; i < Buttons.Count; i++)
			{
				var button = Buttons[i];
				var collider = button.GetComponent<BoxCollider>();
				if (collider == null)
					throw new ArgumentException("GameObjects in TabManager::Buttons must contain BoxColider");

				var behav = button.AddComponent<TabButtonBehaviour>();
				var index = i;
				behav.Click += (() => SelectTabWithIndex(index));
			}

			// All tabs are hidden first so only the start tab is visible.
			foreach (var tab in Tabs)
				tab.SetActive(false);

			SelectTabWithIndex(StartIndex);

			// Set after the first selection so OnSelectedIndexChanged does not fire during setup.
			_isInited = true;
		}

		void SelectTabWithIndex(int index)
		{
			// Reselecting the current index does nothing and raises no event.
			if (_selectedIndex == index)
				return;

			if (_selectedTab != null)
				_selectedTab.SetActive(false);

			if (_selectedButton != null)
				_selectedButton.IsSelected = false;

			if (index > -1)
			{
				// Tab and button lists may differ in length; each is used only where the index is
				// in range. A negative or out-of-range index clears the selection but is still
				// stored.
				if (index < Tabs.Count || index < Buttons.Count)
				{
					if (Tabs.Count > index)
					{
						_selectedTab = Tabs[index];
						_selectedTab.SetActive(true);
					}

					if (Buttons.Count > index)
					{
						_selectedButton = Buttons[index].GetComponent<BaseTabButton>();
						if (_selectedButton != null)
							_selectedButton.IsSelected = true;
					}
				}
			}

			_selectedIndex = index;
			if (OnSelectedIndexChanged != null && _isInited)
				OnSelectedIndexChanged();
		}
	}
}
