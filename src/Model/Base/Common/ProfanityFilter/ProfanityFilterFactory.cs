/*
 * Creates a ProfanityFilter from the three profanity lists in AppModel.StringResorces, read at the
 * moment Build is called.
 */
namespace Assets.Model.Base.Common.ProfanityFilter
{
	public static class ProfanityFilterFactory
	{
		public static ProfanityFilter Build()
		{
			var resources = AppModel.StringResorces;
			return new ProfanityFilter(resources.ProfanityWords, 
			                           resources.ProfanityWordStarts, 
			                           resources.ProfanityWordParts);
		}
	}
}
