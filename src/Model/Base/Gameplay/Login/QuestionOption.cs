/*
 * One answer to an auth question: option id, whether the choice is sent to the server, opaque
 * data, follow-up actions, and account-selection or text content.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class QuestionOption
    {
        [Json("i")]
        public int OptionId;

        [Json("r")]
        public bool SendResult;

        [Json("p")]
        public string TransparentData;

        [Json("a")]
        public List<DeviceAuthAction> Actions;

        [Json("d")]
        public QuestionOptionSelectAccount SelectAccountData;

        [Json("t")]
        public QuesionOptionText TextData;
    }
}
