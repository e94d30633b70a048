/*
 * Serializable skill state of a user under short JSON keys. Update copies points and discard
 * count, then merges skills matched by type id, and both callbacks queue the skill on the user's
 * OnChanged.
 */
using Json;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Skills {
	public class UserSkillData : IUpdatable<UserSkillData> {
		[Json.Json("s")]
		public List<Skill> Skills;
		[Json.Json("p")]
		public int SkillPoints;
		[Json.Json("d")]
		public int PointDiscardsCount;

		public void Update(UserEditContext user, UserSkillData other) {
			SkillPoints = other.SkillPoints;
			PointDiscardsCount = other.PointDiscardsCount;
			UpdatableUtils.UpdateAll(
					user, 
					ref Skills, other.Skills, 
					(t, o) => t.TypeId == o.TypeId, 
					(u, skill) => u.Skills.OnChanged.Enqueue(skill), 
					(u, skill) => u.Skills.OnChanged.Enqueue(skill)
					);
		}

		public int CalcHash() {
			var hash = SkillPoints;
			// Multiplying by 397 before each xor makes the hash depend on field order.
			hash = hash * 397 ^ PointDiscardsCount;
			hash = hash * 397 ^ UpdatableUtils.CalcHash(Skills, o => o.CalcHash());
			return hash;
		}
	}
}
