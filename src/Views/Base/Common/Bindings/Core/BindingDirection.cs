/*
 * Names which way a binding syncs data; the extensions say whether view changes are tracked
 * (TwoWays, ViewToModelOnly) or the view is updated from the model (TwoWays, ModelToViewOnly).
 */
using System.Diagnostics.CodeAnalysis;

namespace Assets.Views.Base.Common.Bindings.Core
{
    public enum BindingDirection
    {
        TwoWays,
        ModelToViewOnly,
        ViewToModelOnly
    }

    [ExcludeFromCodeCoverage]
    public static class BindingDirectionExtensions
    {
        [ExcludeFromCodeCoverage]
        public static bool NeedsViewTracking(this BindingDirection val)
        {
            return val == BindingDirection.TwoWays || val == BindingDirection.ViewToModelOnly;
        }

        [ExcludeFromCodeCoverage]
        public static bool NeedsViewUpdate(this BindingDirection val)
        {
            return val == BindingDirection.TwoWays || val == BindingDirection.ModelToViewOnly;
        }
    }
}
