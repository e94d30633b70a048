namespace Assets.Model.Base.Gameplay.AI.Attack.Base
{
	/// <summary>
	/// Option reads of a nullable value: IsSome when it holds one, Unwrap to take it (throws when
	/// it holds none).
	/// </summary>
	public static class OptionExtensions
	{
		public static bool IsSome<T>(this T? value) where T : struct
		{
			return value.HasValue;
		}

		public static T Unwrap<T>(this T? value) where T : struct
		{
			return value.Value;
		}
	}
}
