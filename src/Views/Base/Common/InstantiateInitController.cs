namespace Assets.Views.Base.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Collects the behaviours that are enabled while a prefab is being instantiated and starts them
    /// once the whole instance tree exists (AddChildWithInit calls InitAndClear after parenting).
    /// Both view stacks register here, each with its own IInstantiateInitable.
    /// </summary>
    public static class InstantiateInitController
    {
        private static readonly List<Action> Pending = new List<Action>();

        public static void AddToInit(Managing.IInstantiateInitable item)
        {
            Pending.Add(item.InstantiateInit);
        }

        public static void AddToInit(Initialization.IInstantiateInitable item)
        {
            Pending.Add(item.InstantiateInit);
        }

        public static void InitAndClear()
        {
            // A started behaviour may instantiate again and register more; those wait for their own call.
            var pending = Pending.ToArray();
            Pending.Clear();
            foreach (var init in pending)
            {
                init();
            }
        }
    }
}
