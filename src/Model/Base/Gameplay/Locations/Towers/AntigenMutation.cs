using System;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers {
    public class AntigenMutation {
        [Json("u")] public long UserId;
        [Json("d")] public DateTime Date;
        [Json("a")] public double AntigenSpent;
    }
}
