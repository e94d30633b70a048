/*
 * Names three HTTP verbs, GET, POST and DELETE, numbered 0 to 2.
 */
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
