/*
 * Provides the single-path binding, whose Path field is its only registered path. It also adds
 * helpers that tell which data flows a NguiBindingDirection value asks for.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public class NguiBinding : NguiBaseBinding
    {
        public BindingPath Path;

        protected override void RegisterPaths()
        {
            RegisterPath(ref Path);
        }
    }

    public static class NguiBindingDirectionExtensions
    {
        /// <summary>
        /// TwoWay and ViewToModelOnly need changes in the view to be watched.
        /// </summary>
        public static bool NeedsViewTracking(this NguiBindingDirection val)
        {
            return val == NguiBindingDirection.TwoWay || val == NguiBindingDirection.ViewToModelOnly;
        }

        /// <summary>
        /// TwoWay and ModelToViewOnly need the view to be refreshed from the model.
        /// </summary>
        public static bool NeedsViewUpdate(this NguiBindingDirection val)
        {
            return val == NguiBindingDirection.TwoWay ||
                   val == NguiBindingDirection.ModelToViewOnly;
        }
    }
}
