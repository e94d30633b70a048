// Stands in for the Facebook SDK's ILoginResult: the answer to FB.LogInWithReadPermissions.
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
    }
}
