/*
 * A button input contract with click, long press and press events, where the press event carries a
 * bool. It has settable click and long press sounds and independent switches enabling click and
 * long press.
 */
using Assets.Views.Base.Sound;
using System;
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Buttons {
    public interface IPressHandler {
        event Action   Clicked;
        event Action   LongPressed;
        event Action<bool> Pressed;

        SoundAsset          ClickSound         { get; set; }
        AudioClip           LongPressSound     { get; set; }

        bool                ClickEnabled       { get; set; }
        bool                LongPressEnabled   { get; set; }
    }
}
