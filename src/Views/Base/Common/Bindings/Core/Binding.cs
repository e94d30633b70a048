/*
 * Binding with one serialized Path, which is registered as-is or as an empty path when null.
 */
namespace Assets.Views.Base.Common.Bindings.Core
{
    public class Binding : BaseBinding
    {
        public BindingPath Path;

        protected override void RegisterPaths()
        {
            RegisterPath(ref Path);
        }
    }
}
