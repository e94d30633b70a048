namespace Assets.Model.Base.Gameplay.Misc
{
	/// <summary>
	/// A note identified by a 64-bit Id.
	/// </summary>
	public interface INote
	{
		long Id { get; }
	}
}
