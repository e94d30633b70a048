/*
 * Skill cell that carries its own IsActive flag, counts developed skills as available and shows
 * only the first level number.
 */
using System.Globalization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Obelisk;
namespace Assets.ViewModel.Nords.Forms.UserInfo
{
	public class NordsSkillsItemContext : SkillsItemContext
	{
		public readonly BoolProperty IsActive = new BoolProperty();

		protected override bool IsSkillAvailable(UserReadContext user, Skill skill)
		{
			return IsDeveloped || base.IsSkillAvailable(user, skill);
		}

		/// <summary>
		/// Expects at least one value; an empty array throws. Culture-invariant formatting keeps
		/// digits the same in every locale.
		/// </summary>
		protected override string GetLevelString(params int[] values)
		{
			return values[0].ToString(CultureInfo.InvariantCulture);
		}
	}
}
