/*
 * Registers every entry of the Paths list as a binding path, for subclasses that bind several
 * values.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public abstract class NguiMultiBinding : NguiBaseBinding
    {
        public List<BindingPath> Paths;

        protected override void RegisterPaths()
        {
            if (Paths == null) return;
            for (int i = 0; i < Paths.Count; i++)
            {
                var path = Paths[i];
                // RegisterPath may replace a null entry with an empty path through the local, so
                // the result is written back into the list.
                RegisterPath(ref path);
                Paths[i] = path;
            }
        }
    }
}
