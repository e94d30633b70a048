// Stands in for the Facebook SDK's OGActionType: the action of an app request.
namespace Facebook.Unity
{
    public enum OGActionType
    {
        SEND
    }
}
