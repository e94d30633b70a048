/*
 * Enum whose zero default is None, plus two values placing an alliance join before or after the
 * tournaments' middle.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public enum JoinedAlliance
	{
		None,
		BeforeTournamentsMiddle,
		AfterTournamentsMiddle,
	}
}
