using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Users
{
    /// <summary>
    /// A worker as the worker repository describes it. The construction data keeps no per-worker
    /// entries, so its info holds no black market offers and no name.
    /// </summary>
    public class RepositoryWorker
    {
        public readonly Info WorkerInfo = new Info();

        public class Info
        {
            public readonly List<int> BlackMarketItemIdsRef = new List<int>();
            public LocalizedText NameLocalized;
        }
    }
}
