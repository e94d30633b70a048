using Assets.Model.Base.Common.Analytics;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
	/// <summary>
	/// Reports an opened form to analytics as a screen named after its form type.
	/// </summary>
	public static class FormsAnalytics
	{
		public static void LogScreen(AnalyticsManager analytics, FormType type, object state)
		{
			if (analytics != null)
				analytics.LogScreen(type.ToString());
		}
	}
}
