/*
 * Contract for objects that have a SceneObjectType and a ConstructionObjInfo that can be read and
 * replaced.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;

using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;



namespace Assets.Model.Base.Gameplay.Normalization

{

    public interface INConstructible

    {

        SceneObjectType Type { get; }



				ConstructionObjInfo ConstructionInfo { get; set; }

    }

}
