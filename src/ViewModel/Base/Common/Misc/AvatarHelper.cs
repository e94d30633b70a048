/*
 * Picks an avatar identifier for a user note and maps favourite-user categories to icon indexes.
 * The avatar is chosen in priority order: one of two bracketed photo markers, then the sector
 * avatar, then the character type id, and finally the default "0".
 */
using System.Globalization;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Gameplay.Misc;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class AvatarHelper
    {
        public const string LapidusId = "edifier";
        public const string MorganaId = "enemy";

        public const string Lapidus = "[lapidus]";
        public const string Morgana = "[morgana]";

        public const string DefaultAvatar = "0";

        public static string GetAvatarString(UserNote note)
        {
            // Only the two bracketed markers are matched, so any other photo value falls through
            // to the next checks.
            if (!string.IsNullOrEmpty(note.PhotoUrl))
            {
                switch (note.PhotoUrl)
                {
                    case Lapidus:
                        return LapidusId;
                    case Morgana:
                        return MorganaId;
                }
            }

            if (note.SectorAvatar != null)
            {
                return note.SectorAvatar;
            }

            if (note.CharacterTypeId != null)
            {
                // Invariant culture keeps the number format the same in every locale, so 12
                // becomes "12".
                return note.CharacterTypeId.Value.ToString(CultureInfo.InvariantCulture);
            }

            return DefaultAvatar;
        }

        public static int GetFavoriteUserIconTypeId(FavoriteUserTypeId type)
        {
            switch (type)
            {
                case FavoriteUserTypeId.Robbery:
                    return 0;
                case FavoriteUserTypeId.Cooperation:
                    return 1;
                case FavoriteUserTypeId.Intelligence:
                    return 2;
                case FavoriteUserTypeId.Revenge:
                    return 3;
                case FavoriteUserTypeId.Info:
                    return 4;
                default:
                    // Any category outside the five listed gives -1.
                    return -1;
            }
        }
    }
}
