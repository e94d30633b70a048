/*
 * Represents one selectable ball that passes its BallID to a supplied callback when clicked, but
 * only while CanOpen is true.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.TreasureBox
{
	public class MagicBallContext : SimpleContext, ISettableContext<MagicBallContext.Params>
	{
		public readonly BoolProperty CanOpen = new BoolProperty(true);
		private Params _params;

		public struct Params
		{
			public int BallID;
			public Action<int> Callback;
		}

		public void Set(Params data)
		{
			_params = data;
		}

		public void UpdateOpenableState(bool state)
		{
			this.CanOpen.Set(state);
		}

		public void OnMagicBallClickHandler()
		{
			// A ball whose Set was never called has a null Callback and ignores clicks.
			if (this._params.Callback != null && this.CanOpen.Value)
			{
				this._params.Callback(this._params.BallID);
			}
		}
	}
}
