/*
 * Gem types starting at 3001 and counting up by one, with an Attack and a Defence member for each
 * troop class.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum GemTypeId

    {

        /// <summary>
        /// No member is 0, so default(GemTypeId) names no gem; Attack values are odd and Defence
        /// values even.
        /// </summary>
        GemTypeInfantryAttack = 3001,

        GemTypeInfantryDefence,

        GemTypeArmouredAttack,

        GemTypeArmouredDefence,

        GemTypeArtilleryAttack,

        GemTypeArtilleryDefence,

        GemTypeAerospaceAttack,

        GemTypeAerospaceDefence

    }

}
