/*
 * Sends the authenticated "GetWelcomeScreenData" request and stores the response in
 * AppModel.Settings.WelcomeScreenData. Errors are ignored, so the setting keeps its previous
 * value. IntroScreenData maps the short JSON keys to a user count and gift type and count.
 */
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpWebServers.Auth.Dto;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.IntroScreen
{
    public class GetWelcomeScreenDataCmd : AuthCmd<IntroScreenData>
    {
        public GetWelcomeScreenDataCmd()
        {
            Init("GetWelcomeScreenData");
        }

        protected override void OnOk()
        {
            AppModel.Settings.WelcomeScreenData = Response.Dto;
        }

        protected override void OnError(FaultDto faultDto)
        {

        }
    }

    public class IntroScreenData
    {
        [Json("u")]
        public long UsersCount;
        [Json("g")]
        public int GiftType;
        [Json("c")]
        public int GiftCount;
    }
}
