/*
 * Base for map item contexts. Refresh marks the item initialized and delegates to OnRefresh. The
 * generic form holds a note keyed by its Id, or -1 when none. Set swaps the note only when it
 * differs, then flags NoteChanged and resubscribes, and the flag stays true until the next refresh
 * finishes.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    public abstract class GlobalMapItemContext : RefreshableContext
    {
        public readonly MapPosProperty Position = new MapPosProperty();

        public abstract void OpenMenu();

        public bool Initialized { get; private set; }

        protected abstract void OnRefresh(UserReadContext user);

        protected override void Refresh(UserReadContext user)
        {
            Initialized = true;
            OnRefresh(user);
        }
    }

    public abstract class GlobalMapItemContext<TNote> : GlobalMapItemContext, IKeyAdapter, ISettableContext<TNote>
        where TNote : class, INote<long>
    {
        protected TNote Note;

        public GlobalMapItemContext()
        {
            NoteChanged = true;
        }

        public bool NoteChanged { get; private set; }

        public long NoteId
        {
            get
            {
                return Note == null ? -1 : Note.Id;
            }
        }

        public long Key
        {
            get { return NoteId; }
        }

        public virtual void Set(TNote value)
        {
            // A note with the same reference or the same Id is ignored, so new field values on a
            // note whose Id is unchanged are not applied.
            if (Note == value || CheckEquals(value)) return;

            NoteChanged = true;

            Note = value;
            MarkAsDirtyAndResubscribe();
        }

        protected virtual bool CheckEquals(TNote value)
        {
            return NoteId == value.Id;
        }

        protected sealed override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            // Reset after OnRefresh has run, so subclasses see true on the first refresh after a
            // new note.
            NoteChanged = false;
        }
    }
}
