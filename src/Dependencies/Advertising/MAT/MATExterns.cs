/*
 * Declares an empty internal class with no members or behavior.
 */
namespace Assets.Dependencies.Advertising.MAT {
	internal class MATExterns {
	}
}
