/*
 * Scale choice: Auto, which is zero and the default, or an explicit Sd or Hd.
 */
namespace Assets.Views.Base.Common.Misc
{
	public enum PlatformScale
	{
		Auto,
		Sd,
		Hd
	}
}
