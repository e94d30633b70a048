/*
 * One row of the skill tree, holding the three slot contexts that ObeliskContext fills for X
 * values 1, 2 and 3.
 */
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.Obelisk
{
	public class SkillTreeRowContext : RefreshableContext
	{
		public readonly SkillsItemContext First = new SkillsItemContext();
		public readonly SkillsItemContext Second = new SkillsItemContext();
		public readonly SkillsItemContext Third = new SkillsItemContext();

		/// <summary>
		/// Chains onward, so the three new items replace those created by the field initializers.
		/// </summary>
		public SkillTreeRowContext()
			: this(new SkillsItemContext(), new SkillsItemContext(), new SkillsItemContext())
		{

		}

		public SkillTreeRowContext(SkillsItemContext first, SkillsItemContext second, SkillsItemContext third)
		{
			First = first;
			Second = second;
			Third = third;
		}
	}
}
