/*
 * Option sets for playing a tween: the direction to play, and how enabling and disabling relate to
 * playback.
 */
namespace AnimationOrTween
{
	public enum EnableCondition : int
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}

	public enum DisableCondition : int
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	public enum Direction : int
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
