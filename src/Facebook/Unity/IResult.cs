// Stands in for the Facebook SDK's IResult (the rest of the SDK beside these files is not in the
// project): the members FacebookManager reads from an answer.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        /// <summary>
        /// Null when the call succeeded.
        /// </summary>
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }
}
