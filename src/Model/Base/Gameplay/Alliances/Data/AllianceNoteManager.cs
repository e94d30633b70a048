/*
 * Keeps alliance notes by id. Visit data sets a note's MembersCount, so an alliance with 12
 * members gives 12.
 */
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Misc;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceNoteManager : NoteManager<long, AllianceNote>
	{
		public void UpdateFromVisitData(long id, AllianceGameData gameData)
		{
			lock (Notes)
			{
				AllianceNote note;
				if (!Notes.TryGetValue(id, out note))
					return;

				note.MembersCount = gameData.MembershipData.Members.Count;
			}

			// Runs outside the lock and only when a note exists; an unknown id returns early
			// without it.
			PostUpdate(id);
		}
	}
}
