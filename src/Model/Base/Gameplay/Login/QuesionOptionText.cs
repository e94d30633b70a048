/*
 * Content of a text answer option: one localized text.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class QuesionOptionText
    {
        [Json("t")]
        public LocalizedText Text;
    }
}
