/*
 * Top-level deep link destinations numbered 1 to 3; the default value 0 has no name.
 */
namespace Assets.Model.Base.Gameplay.DeepLinking

{
    public enum DeepLinkTarget

    {

        Form = 1,

        Battle,

        Profile

    }

}
