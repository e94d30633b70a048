namespace Assets.Utils.Attributes
{
    /// <summary>
    /// Extra data the manifest may attach to an asset; the client reads none of it.
    /// </summary>
    public class AdditionalInfo
    {
    }
}
