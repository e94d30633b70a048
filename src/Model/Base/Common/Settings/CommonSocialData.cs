/*
 * Groups a user's social data, the ids of their friends and a network connection record.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Common.Settings {

public class CommonSocialData {
  public UserSocialData Data;
  public List<string> FriendIds;
  public NetworkConnectionDto NetworkConnectionDto;
}

}
