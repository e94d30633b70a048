/*
 * Writes a user's skill data in GameData.SkillData, while reads come from the base
 * SkillWrapperReadOnly. Each writing member except Remove first calls InitializeIfNeeded. On the
 * first write, that creates the data with an empty skill list and starting points worked out from
 * account level and raid progress. Each add or remove queues the affected skill on OnChanged.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Skills {
	public class SkillWrapper : SkillWrapperReadOnly{
		public SkillWrapper(User user) : base(user) {}

		public Skill MakeAndAdd(int skillTypeId) {
			InitializeIfNeeded();
			var skill = MakeSkill(skillTypeId);
			Add(skill);
			return skill;
		}

		public void Add(Skill skill) {
			InitializeIfNeeded();
			// The indexer finds any skill already held with this type id, and a second skill of
			// the same type is rejected.
			var existingSkill = this[skill.TypeId];
			if (existingSkill != null) {
				throw new ArgumentException("skill already added");
			}
			GameData.SkillData.Skills.Add(skill);
			OnChanged.Enqueue(skill);
		}

		public void Remove(int skillTypeId) {
			// Remove never creates skill data; with no data or no such skill it returns without
			// queuing a change.
			if (GameData.SkillData == null) {
				return;
			}
			var existingSkill = this[skillTypeId];
			if (existingSkill == null) {
				return;
			}
			GameData.SkillData.Skills.RemoveAll(s => s.TypeId == existingSkill.TypeId);
			OnChanged.Enqueue(existingSkill);
		}

		new public int PointDiscardsCount {
			get { return base.PointDiscardsCount; }
			set {
				InitializeIfNeeded();
				GameData.SkillData.PointDiscardsCount = value;
			}
		}

		new public int Points {
			get { return base.Points; }
			set {
				InitializeIfNeeded();
				GameData.SkillData.SkillPoints = value;
			}
		}

		private Skill MakeSkill(int skillTypeId) {
			var skill = new Skill();
			skill.TypeId = skillTypeId;
			skill.ConstructionInfo = new ConstructionObjInfo();
			return skill;
		}

		private void InitializeIfNeeded() {
			if (GameData.SkillData != null) {
				return;
			}

			GameData.SkillData = new UserSkillData {
				Skills = new System.Collections.Generic.List<Skill>(),
				SkillPoints = GetInitialPoints()
			};
		}

		private int GetInitialPoints() {
			var result = 0;
			// Adds the per-level points for each account level from 5 up to the current one, then
			// two per highest won raid level: at level 6 with MaxWonLevel 3 the total is points(5)
			// + points(6) + 6.
			for (var level = 5; level <= GameData.Account.Level; ++level) {
				result += GetPointsByUserLevel(level);
			}
			if (GameData.RaidData != null) {
				result += GameData.RaidData.MaxWonLevel * 2;
			}
			return result;
		}

		private int GetPointsByUserLevel(int level) {
			var skillData = StaticData.Current.SkillData;
			if (skillData == null || skillData.SkillPointsPerLevel == null) {
				return 0;
			}
			// Takes the value of the first entry, in enumeration order, whose key is at least the
			// level, so keys act as upper bounds of level bands; a level above every key throws.
			foreach (var pair in skillData.SkillPointsPerLevel) {
				if (pair.Key >= level) {
					return pair.Value;
				}
			}

			throw new ArgumentException();
		}
	}
}
