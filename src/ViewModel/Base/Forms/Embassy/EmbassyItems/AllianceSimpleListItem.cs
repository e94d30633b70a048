/*
 * Holds the bound parts of a simple alliance list row: an alliance note, its emblem, and text
 * properties for place and required level. The constructor creates every part, so the readonly
 * fields are never null.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public class AllianceSimpleListItem : SimpleContext
	{
		public readonly AllianceNoteContext AllianceNote;
		public readonly AllianceEmblemContext EmblemContext;
		public readonly StringProperty Place;
		public readonly StringProperty RequiredLevel;
		
		public AllianceSimpleListItem()
		{
			AllianceNote = new AllianceNoteContext();
			EmblemContext = new AllianceEmblemContext();
			Place = new StringProperty();
			RequiredLevel = new StringProperty();
		}

		public void Set()
		{
			
		}
	}
}
