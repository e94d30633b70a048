/*
 * Content for an account-selection question: the cluster it concerns, plus a localized title and
 * description.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class AskQuestionSelectAccount
    {
        [Json("c")]
        public int ClusterId;

        [Json("d")]
        public LocalizedText Description;

        [Json("t")]
        public LocalizedText Title;
    }
}
