using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    /// <summary>
    /// Which building groups a shop tab lists, less the excluded type ids.
    /// </summary>
    public class ShopTabData {
        public ShopTab Tab { get; set; }
        public List<int> Groups { get; set; }
        public int[] ExcludeIds { get; set; }
    }
}
