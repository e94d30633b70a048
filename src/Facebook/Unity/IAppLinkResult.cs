/*
 * Describes a result that carries app link data: three strings and a dictionary of extra values.
 */
using System.Collections.Generic;


namespace Facebook.Unity {
    public interface IAppLinkResult : IResult {
        string Url { get; }
        string TargetUrl { get; }
        string Ref { get; }
        IDictionary<string, object> Extras { get; }
    }
}
