/*
 * Holds the A/B test group ids received at sign-in and answers whether the user belongs to a given
 * group, returning copies of the ids to callers.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.AbTests
{
	public class AbTestManager
	{
		private List<int> _userTestingGroups;

		public void Update(SignInResultDto dto)
		{
			// Keeps the dto's list reference itself, so later changes to that list are seen here.
			_userTestingGroups = dto.AbTestGroupIds;
		}

		public bool IsUserInGroup(AbTestGroupId groupId)
		{
			if (_userTestingGroups == null)
				return false;
			foreach (int g in _userTestingGroups)
			{
				// Groups are matched by the enum's integer value.
				if (g == (int) groupId)
					return true;
			}
			return false;
		}

		public List<int> GetUserTestingGroups()
		{
			// A fresh list is returned each time, empty before any Update, so callers cannot alter
			// the stored ids.
			List<int> res = new List<int>();
			if (_userTestingGroups == null)
				return res;
			foreach (int g in _userTestingGroups)
				res.Add(g);
			return res;
		}
	}
}
