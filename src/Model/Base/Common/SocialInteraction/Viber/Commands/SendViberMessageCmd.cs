/*
 * Viber server command send_message that sends one message of a given type to a single contact.
 * The contact is addressed by its note's Id and the request is authenticated with the stored
 * access token. ViberMessage holds the text, image, caption and action fields of the payload.
 */
#region using

using Assets.Model.Base.Network.ViberServer;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class ViberMessage
    {
        [Json("#txt")] public string Text;
        [Json("#img")] public string Image;
        [Json("#caption")] public string Caption;
        [Json("#action")] public string Action;
    }

    public class SendViberMessageCmd : ViberCmd<SendViberMessageCmd.Input, SendViberMessageCmd.Output>
    {
        public SendViberMessageCmd(ViberMessageType type, ViberNote reciver, ViberMessage message, string tag)
        {
            const string method = "send_message";

            // The sequence number is always sent as 0; the reply carries a seq value that OnOk
            // ignores.
            Init(method, new Input
            {
                Token = AppModel.Social.Viber.AcessToken,
                Destination = reciver.Id,
                Tag = tag,
                SequenceNumber = 0,
                Type = type,
                Message = message
            });
        }


        protected override void OnOk(Output result)
        {
        }


        public class Input
        {
            [Json("token")] public string Token;
            [Json("dest")] public string Destination;
            [Json("tag")] public string Tag;
            [Json("seq")] public int SequenceNumber;
            [Json("type")] public ViberMessageType Type;
            [Json("message")] public ViberMessage Message;
        }

        public class Output : ViberDto
        {
            [Json("seq")] public int SequenceNumber;
        }
    }
}
