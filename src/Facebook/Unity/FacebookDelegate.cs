/*
 * Declares two callbacks: one takes a result constrained to IResult, the other a visibility flag.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void HideUnityDelegate(bool isUnityShown);
}
