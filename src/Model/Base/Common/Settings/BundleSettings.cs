/*
 * Carries the bundle manifest, which stays null until assigned.
 */
namespace Assets.Model.Base.Common.Settings
{
	using Assets.Model.Base.Gameplay.Login.Bundles;
	
	public class BundleSettings
	{
		public Manifest Manifest;

		public BundleSettings()
		{
		}
	}
}
