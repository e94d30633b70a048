/*
 * Provides a shared lookup from integer rank keys to icon sprite names.
 */
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Forms.AllianceStatistics
{
  public static class AllianceRankIconHelper
  {
    /// <summary>
    /// Keys 80 and 1000 both map to "Recruit". Indexing with a key not listed throws, so
    /// TryGetValue is needed for unknown keys.
    /// </summary>
    public static readonly Dictionary<int, string> RankSprites = new Dictionary<int, string>()
    {
      {
        10,
        "Leader"
      },
      {
        20,
        "Deputy"
      },
      {
        30,
        "Procurator"
      },
      {
        40,
        "Elite"
      },
      {
        45,
        "Diplomat"
      },
      {
        50,
        "Attacker"
      },
      {
        55,
        "Intelligence"
      },
      {
        60,
        "Defender"
      },
      {
        70,
        "Staff"
      },
      {
        80,
        "Recruit"
      },
      {
        90,
        "Trainee"
      },
      {
        1000,
        "Recruit"
      }
    };
  }
}
