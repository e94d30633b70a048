/*
 * Exposes a readable and writable integer Depth.
 */
namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
	public interface IDepthProperty
	{
		int Depth { get; set; }
	}
}
