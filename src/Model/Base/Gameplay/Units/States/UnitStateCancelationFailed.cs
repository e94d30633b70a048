/*
 * Declares an empty unit state class that carries no serialized fields.
 */
namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStateCancelationFailed
	{
	}
}
