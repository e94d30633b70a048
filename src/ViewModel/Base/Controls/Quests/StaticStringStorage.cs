using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Controls.Quests
{
	/// <summary>
	/// Fixed UI strings looked up by key through the localizer.
	/// </summary>
	public static class StaticStringStorage
	{
		public static string GetString(string key)
		{
			return Localizer.Instance.Localize(key);
		}
	}
}
