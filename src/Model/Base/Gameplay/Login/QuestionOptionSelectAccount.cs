/*
 * Content of an account-choice option: create a new account or pick a user id, flags for its
 * linked account kinds, and a localized label.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class QuestionOptionSelectAccount
    {
        [Json("n")]
        public bool CreateNew;

        [Json("u")]
        public long UserId;

        [Json("g")]
        public bool GlobalAccount;

        [Json("f")]
        public bool FacebookAccount;

        [Json("v")]
        public bool ViberAccount;

        [Json("p")]
        public LocalizedText Text;
    }
}
