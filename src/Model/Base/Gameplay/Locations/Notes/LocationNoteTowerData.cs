using System;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteTowerData {
        [Json("l")] public int Level;
        [Json("c")] public DateTime? ConsumptionStartTime;
    }
}
