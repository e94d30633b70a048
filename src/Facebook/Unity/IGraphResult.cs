// Stands in for the Facebook SDK's IGraphResult: the answer to FB.API.
namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
    }
}
