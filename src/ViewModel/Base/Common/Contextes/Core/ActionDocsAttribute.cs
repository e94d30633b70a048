using System;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// Documentation pages a context member can be listed on.
	/// </summary>
	public enum ActionDocsPage
	{
		MappingContexts
	}

	/// <summary>
	/// Describes a context member for the binding documentation: the page it belongs to, its kind,
	/// a description and a note. It has no effect at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class ActionDocsAttribute : Attribute
	{
		public ActionDocsAttribute(ActionDocsPage page, string kind, string description, string note)
		{
			Page = page;
			Kind = kind;
			Description = description;
			Note = note;
		}

		public ActionDocsPage Page { get; private set; }
		public string Kind { get; private set; }
		public string Description { get; private set; }
		public string Note { get; private set; }
	}
}
