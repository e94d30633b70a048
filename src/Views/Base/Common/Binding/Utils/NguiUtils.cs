using Assets.Views.Base.Common.Bindings;

namespace Assets.Views.Base.Common.Binding.Utils
{
    public static class NguiUtils
    {
        /// <summary>
        /// Replaces each $key$ with its localized text and "$$" with '$', as TextBinding does.
        /// </summary>
        public static string LocalizeFormat(string input)
        {
            return TextBinding.LocalizeFormat(input);
        }
    }
}
