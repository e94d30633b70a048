/*
 * Publishes click, long-press and bool press-state events, with enable switches and sounds for
 * click and long press.
 */
using System;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public interface IPressHandler
	{
		event Action Clicked;

		event Action LongPressed;

		event Action<bool> Pressed;

		SoundAsset ClickSound { get; set; }

		AudioClip LongPressSound { get; set; }

		bool ClickEnabled { get; set; }

		bool LongPressEnabled { get; set; }
	}
}
