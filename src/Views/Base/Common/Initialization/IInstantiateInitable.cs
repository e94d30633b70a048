/*
 * Contract for a parameterless initialization hook tied to instantiation.
 */
namespace Assets.Views.Base.Common.Initialization
{
	public interface IInstantiateInitable
	{
		void InstantiateInit();
	}
}
