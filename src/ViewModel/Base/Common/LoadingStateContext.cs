using Assets.Model.Base.Common;

namespace Assets.ViewModel.Base.Common
{
	/// <summary>
	/// Context of the loading scene: follows the game loading steps that the login sends.
	/// </summary>
	public class LoadingStateContext : BaseLoadingContext
	{
		private static readonly GlobalEventGameLoadingProgress[] Steps =
		{
			GlobalEventGameLoadingProgress.CheckCredentials,
			GlobalEventGameLoadingProgress.Authenticating,
			GlobalEventGameLoadingProgress.Authenticated,
			GlobalEventGameLoadingProgress.BundlesLoading,
			GlobalEventGameLoadingProgress.SingIn,
			GlobalEventGameLoadingProgress.Redirecting,
			GlobalEventGameLoadingProgress.ModelStarting,
			GlobalEventGameLoadingProgress.ModelStarted,
			GlobalEventGameLoadingProgress.DelayedBundlesLoading,
			GlobalEventGameLoadingProgress.MainSceneLoading
		};

		/// <summary>
		/// Share of the loading steps passed, from 0 to 1.
		/// </summary>
		public readonly Contextes.Core.FloatProperty Progress = new Contextes.Core.FloatProperty();

		protected override void HandleStatus(GlobalEventGameLoadingProgress e)
		{
			var index = System.Array.IndexOf(Steps, e);
			if (index >= 0)
				Progress.Set((index + 1) / (float) Steps.Length);
		}
	}
}
