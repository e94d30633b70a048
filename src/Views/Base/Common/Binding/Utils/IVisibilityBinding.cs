/*
 * Reports visibility at overall, object and component level, plus a hook to invalidate the parent.
 */
namespace Assets.Views.Base.Common.Binding.Utils
{
	public interface IVisibilityBinding
	{
		bool Visible { get; }

		bool ObjectVisible { get; }

		bool ComponentVisible { get; }

		void InvalidateParent();
	}
}
