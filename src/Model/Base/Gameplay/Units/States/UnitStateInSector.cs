/*
 * Declares an empty unit state class that carries no fields.
 */
namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStateInSector
	{
	}
}
