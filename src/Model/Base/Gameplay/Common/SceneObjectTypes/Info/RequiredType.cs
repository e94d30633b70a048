/*
 * Requirement kinds numbered 1 to 3, so the default value 0 names none.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum RequiredType

    {

        SceneObject = 1,


        Achievement,



        BlackMarketPackItem

    }

}
