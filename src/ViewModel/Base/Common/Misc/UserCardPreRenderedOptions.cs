using Assets.Model.Base.Gameplay.Users.Notes;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// What a pre-rendered user card shows: the user's note and the serialized note and portrait it is rendered from.
    /// </summary>
    public class UserCardPreRenderedOptions
    {
        public readonly UserNote User;
        public readonly string Note;
        public readonly string Portrait;

        public UserCardPreRenderedOptions(UserNote user, string note, string portrait)
        {
            User = user;
            Note = note;
            Portrait = portrait;
        }
    }
}
