/*
 * Pairs a question with callbacks for the chosen option and for failure.
 */
using System;

namespace Assets.Model.Base.Gameplay.Login
{
    public class GlobalEventAskQuestion
    {
        public AskQuestionParams Params;
        public Action<QuestionOption> ResultCallback;
        public Action ErrorCallback;
    }
}
