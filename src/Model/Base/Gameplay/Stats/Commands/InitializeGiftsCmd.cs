/*
 * Sends the client's gift requests as InitializeGifts and, on the server's reply, replaces the
 * user's whole FreeGifts state with the returned FreeGiftsInfo.
 */
namespace Assets.Model.Base.Gameplay.Stats.Commands
{
	using System.Collections.Generic;
	using Json;
	using Misc.FreeGifts;
	using Model.Base.Gameplay.Users.Data;
	using Model.Base.Network.GameServer;

	public class InitializeGiftsCmd : UserEditCmd<InitializeGiftsCmd.Input, InitializeGiftsCmd.Output>
	{
		public class Input
		{
			[JsonAttribute("g")]
			public List<ClientGiftRequest> GiftRequests;
		}

		public class Output
		{
			[JsonAttribute("g")]
			public FreeGiftsInfo GiftInfo;
		}

		public InitializeGiftsCmd(List<ClientGiftRequest> giftRequests)
		{
			const string COMMAND_NAME = "InitializeGifts";

			var requestData = new Input() { GiftRequests = giftRequests };
			Init(COMMAND_NAME, requestData);
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			// Assigned rather than merged, so any local FreeGifts state not in the reply is
			// discarded.
			user.Stats.FreeGifts = output.GiftInfo;
		}
	}
}
