/*
 * Lists request lifecycle steps for command log records, numbered implicitly from 1 to 9 in
 * declaration order, so zero is unassigned and inserting a member renumbers every member after it.
 */
namespace Assets.Model.Base.Common.Logging.Records
{
    public enum CommandActionType
    {
        Start = 1,
        BeginGetRequestStream,
        EndGetRequestStream,
        EndGetResponse,
        HandleTimeout,
        Abort,
        Restart,
        Restore,
        Exception,
    }
}
