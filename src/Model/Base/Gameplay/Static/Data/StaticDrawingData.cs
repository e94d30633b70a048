/*
 * Static table of the clicks needed for each drawing part.
 */
namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticDrawingData {
		[Json.Json("c")] public int[] ClicksPerDrawingPart;
	}
}
