/*
 * Maps numeric error codes to names. 0 means success and 1 to 14 name distinct failures. One
 * negative value, -200, stands apart from the rest. Every value is explicit, so reordering the
 * members keeps their numbers.
 */
namespace Assets.Model.Base.Network.ViberServer {
    public enum ViberErrorCode {
        Success                   = 0,
        InternalFailure           = 1,
        BadAppId                  = 2,
        NotPermitted              = 3,
        NotRegistered             = 4,
        NotAuthenticated          = 5,
        ReceiverNotReg            = 6,
        InvalidData               = 7,
        InvalidMessageType        = 8,
        InvalidDestination        = 9,
        NoSuitableDevice          = 10,
        AppsApiBadParameters      = 11,
        AppsApiAppBlocked         = 12,
        AppsApiTimeout            = 13,
        AppsApiMessageTypeBlocked = 14,
        RestStatusNoPostData      = -200
    }
}
