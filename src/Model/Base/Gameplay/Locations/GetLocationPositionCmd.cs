/*
 * Game server command "GetLocationPosition" that sends a tower number and gets back X and Y
 * coordinates. OnOk does nothing with the result.
 */
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Locations
{
	public class GetLocationPositionCmd : GameCmd<GetLocationPositionCmd.Input, GetLocationPositionCmd.Output>
	{
		public GetLocationPositionCmd (int towerNumber)
		{
			Init ("GetLocationPosition", new Input () {
				TowerNumber = towerNumber
			});
		}

		protected override void OnOk (Output result)
		{
		}

		public class Input
		{
			[JsonAttribute ("n")]
			public int TowerNumber;
		}

		public class Output
		{
			[JsonAttribute ("x")]
			public double X;

			[JsonAttribute ("y")]
			public double Y;
		}
	}
}
