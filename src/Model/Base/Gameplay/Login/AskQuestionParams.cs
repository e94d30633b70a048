/*
 * Describes a question sent during device authentication: an id, optional account-selection or
 * text content, and the answer options offered.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class AskQuestionParams
    {
        [Json("i")]
        public int Id;

        [Json("a")]
        public AskQuestionSelectAccount SelectAccountData;

        [Json("t")]
        public AskQuestionText TextData;

        [Json("o")]
        public List<QuestionOption> Options;
    }
}
