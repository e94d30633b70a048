/*
 * Describes client data serialized to JSON under short keys: account credentials, last successful
 * logins and a client GUID string.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Common.Settings
{
    using Assets.Model.Base.Gameplay.Login;
    
    public class ClientData
    {
	    [JsonAttribute("a")]
	    public List<AuthServerUserCredentials> Accounts;

	    [JsonAttribute("l")]
	    public List<DeviceUser> LastSuccessfulLogins;

	    [JsonAttribute("g")]
	    public string ClientGuid;

	    /// <summary>
	    /// Only the login list is created here; Accounts and ClientGuid stay null until set or
	    /// deserialized.
	    /// </summary>
	    public ClientData()
		{
            LastSuccessfulLogins = new List<DeviceUser>();
        }
    }
}
