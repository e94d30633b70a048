/*
 * Turns segment server addresses into segment URLs and keeps the current one, so callers can fetch
 * a URL by segment id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.Settings {

public class ServerSegmentSettings {
  private readonly List<string> _segmentUrls;
  public readonly int CurrentId;
  public readonly string CurrentUrl;

  public ServerSegmentSettings(IEnumerable<string> segmentAddresses, int currentSegmentId) {
    _segmentUrls = segmentAddresses.Select(a => AddressToUrl(a)).ToList();
    CurrentId = currentSegmentId;
    // The current id indexes the list directly, so it must lie in 0..Count-1.
    CurrentUrl = _segmentUrls[CurrentId];
  }

  public static string AddressToUrl(string address) {
    return "http://" + address + "/segment.ashx";
  }

  public int Count { get { return _segmentUrls.Count; } }

  public string this[int segmentId] {
    // Id -1 stands for the current segment; any other id indexes the list.
    get { return segmentId != -1 ? _segmentUrls[segmentId] : CurrentUrl; }
  }
}

}
