/*
 * Reads two flags from the sign-in parameters; both are on unless the exact matching disable token
 * is present.
 */
namespace Assets.Model.Base.Common.Settings
{
	using Assets.Model.Base.Gameplay.Login;
	
	public class AggressivesPackSettings
	{
		public readonly bool Enabled;
		
		public readonly bool ShowInTotal;
		
		public AggressivesPackSettings(SignInResultDto dto)
		{
			this.Enabled = !dto.SignInParameters.Contains("aggressive_packs_disabled");
			this.ShowInTotal = !dto.SignInParameters.Contains("show_in_total_disabled");
		}
	}
}
