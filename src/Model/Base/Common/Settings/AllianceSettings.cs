/*
 * Turns alliance influence on only when the sign-in parameters contain the exact token
 * influence_enabled.
 */
namespace Assets.Model.Base.Common.Settings
{
	using Assets.Model.Base.Gameplay.Login;
	public class AllianceSettings
	{
		public bool InfluenceEnabled;
		
		public AllianceSettings(SignInResultDto dto)
		{
			this.InfluenceEnabled = dto.SignInParameters.Contains("influence_enabled");
		}
	}
}
