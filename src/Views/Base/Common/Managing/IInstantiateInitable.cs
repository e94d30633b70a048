/*
 * Exposes a single InstantiateInit hook.
 */
namespace Assets.Views.Base.Common.Managing 
{
    public interface IInstantiateInitable
    {
        void InstantiateInit();
    }
}
