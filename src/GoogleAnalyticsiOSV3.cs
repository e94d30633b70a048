/// <summary>
/// Declares an empty class with no members or behavior.
/// </summary>
public class GoogleAnalyticsiOSV3
{
}
