using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Looks a scene object type up by its id: 112.GetObjectType().
    /// </summary>
    public static class SceneObjectTypeExtensions
    {
        public static SceneObjectType GetObjectType(this int typeId)
        {
            return StaticData.GetObjectType(typeId);
        }
    }
}
