using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.AI.Attack
{
	/// <summary>
	/// Troop controllers: a troop type is controlled by its static troops info, which carries its
	/// time boost type.
	/// </summary>
	public static class Trooper
	{
		/// <summary>
		/// Null for an id that is no troop type of the static data.
		/// </summary>
		public static TroopsTypeInfo GetController(int typeId)
		{
			var type = StaticData.GetObjectType(typeId);
			return type != null ? type.TroopsInfo : null;
		}
	}
}
