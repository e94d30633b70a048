/*
 * Favorite user kinds: Removed at -1, None at 0 (declared last) and reasons from 1 to 8; None is
 * the default.
 */
namespace Assets.Model.Base.Gameplay.Misc

{
    public enum FavoriteUserTypeId

    {

        Removed = -1,

        Robbery = 1,

        Occupation = 2,

        Intelligence = 3,

        Clan = 4,

        Help = 5,

        Revenge = 6,

        Cooperation = 7,

        Info = 8,

        None = 0

    }

}
