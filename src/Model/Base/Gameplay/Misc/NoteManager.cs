/*
 * Shared store of notes keyed by each note's Id, which subclasses fill and read. Get, Contains,
 * the indexer, the updates and Clear lock the dictionary itself. Events are enqueued only after
 * the lock is released, and subclasses react through the PostUpdate hooks that run after the bulk
 * and by-id updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Misc
{
    public abstract class NoteManager<TKey, TNote> where TNote : class, INote<TKey>
    {
        protected readonly Dictionary<TKey, TNote> Notes = new Dictionary<TKey, TNote>();

        public EventNoExcept NotesChanged = new EventNoExcept("Notes.NotesChanged");
        public EventNoExcept<TKey> NoteChanged = new EventNoExcept<TKey>("Notes.NoteChanged");

        protected NoteManager()
        {
        }

        /// <summary>
        /// The filter runs while the lock is held. The returned list is a new list, but its notes
        /// are the stored objects.
        /// </summary>
        public List<TNote> Get(Func<TNote, bool> whereFunc)
        {
            lock (Notes)
            {
                return Notes.Values.Where(whereFunc).ToList();
            }
        }

        public List<TNote> Get()
        {
            lock (Notes)
            {
                return Notes.Values.ToList();
            }
        }

        public bool Contains(TKey id)
        {
            lock (Notes)
            {
                return Notes.ContainsKey(id);
            }
        }

        public TNote this[TKey id]
        {
            get
            {
                lock (Notes)
                {
                    TNote value;
                    // A missing id yields null instead of throwing.
                    return Notes.TryGetValue(id, out value) ? value : null;
                }
            }
        }

        public int Count
        {
            get { return Notes.Count; }
        }

        /// <summary>
        /// Stores or replaces one note silently, with no event and no PostUpdate, unlike the list
        /// overload. A null note is ignored.
        /// </summary>
        public void Update(TNote note)
        {
            if (note == null)
                return;
            lock (Notes)
            {
                Notes[note.Id] = note;
            }
        }

        /// <summary>
        /// A null or empty list changes nothing and raises nothing. A later note with the same Id
        /// overwrites an earlier one, and NotesChanged fires once for the whole batch.
        /// </summary>
        public void Update(List<TNote> notes)
        {
            if (notes == null)
                return;

            if (notes.Count == 0)
                return; 

            lock (Notes)
            {
                foreach (var note in notes)
                {
                    Notes[note.Id] = note;
                }
            }
            NotesChanged.Enqueue();

            PostUpdate(notes);
        }

        /// <summary>
        /// Changes a stored note in place under the lock. An unknown id or a null action returns
        /// before any event.
        /// </summary>
        protected void Update(TKey id, Action<TNote> action)
        {
            if (action == null)
                return;

            lock (Notes)
            {
                TNote note;
                if (!Notes.TryGetValue(id, out note))
                    return;
                action(note);
            }
            NoteChanged.Enqueue(id);

            PostUpdate(id);
        }

        protected virtual void PostUpdate(TKey id)
        {
        }

        protected virtual void PostUpdate(List<TNote> notes)
        {
        }

        /// <summary>
        /// Empties the store without raising NotesChanged.
        /// </summary>
        public void Clear()
        {
            lock (Notes)
            {
                Notes.Clear();
            }
        }
    }
}
