/*
 * Describes an app request result: a RequestID and a sequence of strings under To.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Facebook.Unity {
    public interface IAppRequestResult : IResult {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }
}
