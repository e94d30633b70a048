/*
 * Broad error classes: Logic (0), Connection, Server, Specific or Unknown.
 */
namespace Assets.ViewModel.Base.Popups
{
    public enum ErrorType
    {
        Logic = 0,
        Connection,
        Server,
        Specific,
        Unknown
    }
}
