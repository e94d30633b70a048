/*
 * Content for a plain text question: one localized text.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class AskQuestionText
    {
        [Json("t")]
        public LocalizedText Text;
    }
}
