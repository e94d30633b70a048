/*
 * Holds lost resources together with a message and a building name.
 */
using Assets.Model.Base.Gameplay.Common;

namespace Assets.ViewModel.Base.Common.Misc
{
    public class LostResourcesParams
    {
        public Resources Res;
        public string Message;
        public string BuildingName;
    }
}
