/*
 * Holds the list of objects placed in a sector scene and merges in a newer copy of that list,
 * matching objects one by one; CalcHash folds every object's own hash.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
	public class Scene : IUpdatable<Scene>
	{
		[JsonAttribute("o")]
		public List<Common.SceneObjects.SceneObject> SceneObjects;

		public void Update(UserEditContext user, Scene other)
		{
			// Two objects match on equal Id, or when the current one has Id -1 and the type and
			// graphics slot agree; the added and removed callbacks pass each affected object on to
			// the user's sector.
			UpdatableUtils.UpdateAll(user, ref SceneObjects, other.SceneObjects,
				(t, o) => t.Id == o.Id || (t.Id == -1 && t.TypeId == o.TypeId && t.GraphicsInfo.SlotId == o.GraphicsInfo.SlotId),
				(u, o) => u.Sector.OnObjectAdded(o),
				(u, o) => u.Sector.OnObjectRemoved(o));
		}

		public int CalcHash()
		{
			return UpdatableUtils.CalcHash(SceneObjects, o => o.CalcHash());
		}
	}
}
