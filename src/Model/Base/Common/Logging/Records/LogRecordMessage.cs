/*
 * The free-text payload of a client log record, stored under key "m".
 */
using Json;

namespace Assets.Model.Base.Common.Logging.Records
{
    public class LogRecordMessage
    {
        [Json("m")]
        public string Message;
    }
}
