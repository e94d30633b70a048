/*
 * Artifact issue sources numbered implicitly 0 to 3; Battle is zero and so the default.
 */
namespace Assets.Model.Base.Gameplay.Artifacts
{
    public enum ArtifactIssueSource
    {
        Battle = 0,
        EarnedPoints,
        Location,
        AllianceAchievement
    }
}
