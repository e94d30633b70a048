/*
 * Plain container that pairs a user id with that user's social data and game data. All three are
 * set only by the constructor and serialized under short JSON keys.
 */
using Json;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Users 
{
    public class User
    {
        [JsonAttribute("i")]
        public long Id
        {
            get; private set;
        }

        [JsonAttribute("s")]
        public UserSocialData SocialData
        {
            get; private set;
        }

        [JsonAttribute("g")]
        public UserGameData GameData
        {
            get; private set;
        }

        public User(long id, UserSocialData socialData, UserGameData gameData)
        {
            Id = id;
            SocialData = socialData;
            GameData = gameData;
        }
    }
}
