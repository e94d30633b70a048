using System;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers {
    public class AntigenTransfer {
        [Json("u")] public long UserId;
        [Json("d")] public DateTime Date;
        [Json("a")] public double AntigenSent;
        [Json("s")] public long SourceTowerId;
        [Json("t")] public long TargetTowerId;
    }
}
