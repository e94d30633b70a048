// Stands in for the Json library's Json.Core.JsonException: thrown on a document that does not parse.
using System;

namespace Json.Core
{
    public class JsonException : Exception
    {
        public JsonException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
