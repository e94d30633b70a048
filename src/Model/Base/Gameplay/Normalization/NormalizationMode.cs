/*
 * Two normalization modes: Full at 0, the default, and Light.
 */
namespace Assets.Model.Base.Gameplay.Normalization

{
    public enum NormalizationMode

    {

        Full,

        Light

    }

}
