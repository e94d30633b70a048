namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes
{
	/// <summary>
	/// Building codes the shop tabs leave out; no other type takes them.
	/// </summary>
	public static class Building
	{
		public const int PortalId = 160;
		public const int JumpGateId = 161;
		public const int GuildWarPortalId = 162;
		public const int LabyrinthId = 163;
		public const int ChamberOfOrderId = 164;
	}
}
