using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Misc
{
    public abstract class NoteManager<T> where T : class, INote
    {
        protected readonly Dictionary<long, T> Notes = new Dictionary<long, T>();
        
        public EventNoExcept NotesChanged = new EventNoExcept("Notes.NotesChanged");
        public EventNoExcept<long> NoteChanged = new EventNoExcept<long>("Notes.NoteChanged");

        protected NoteManager()
        {

        }

        public List<T> Get(Func<T, bool> whereFunc)
        {
            lock (Notes)
            {
                return Notes.Values.Where(whereFunc).ToList();
            }
        }

        public bool Contains(long id)
        {
            lock (Notes)
            {
                return Notes.ContainsKey(id);
            }
        }

        public T this[long id]
        {
            get
            {
                lock (Notes)
                {
                    T val;
                    return !Notes.TryGetValue(id, out val) ? null : val;
                }
            }
        }

        public int Count { get { return Notes.Count; } }

        public void Update(T note)
        {
            if (note == null)
            {
                return;
            }

            lock (Notes)
            {
                Notes[note.Id] = note;
            }
        }

        public void Update(List<T> notes)
        {
            if (notes == null)
            {
                return;
            }

            if (notes.Count == 0)
            {
                return;
            }

            lock (Notes)
            {
                foreach (T note in notes)
                {
                    if (Notes.ContainsKey(note.Id))
                    {
                        Notes[note.Id] = note;
                    }
                    else
                    {
                        Notes.Add(note.Id, note);
                    }
                }
            }

            NotesChanged.Enqueue();
            PostUpdate(notes);
        }

        public void Update(long id, Action<T> action)
        {
            if (action == null)
                return;

            lock (Notes)
            {
                T note;
                if (!Notes.TryGetValue(id, out note))
                    return;

                action(note);
            }

            NoteChanged.Enqueue(id);
            PostUpdate(id);
        }

        protected virtual void PostUpdate(long id)
        {
        }

        protected virtual void PostUpdate(List<T> notes)
        {
        }

        public void Clear()
        {
            lock (Notes)
            {
                Notes.Clear();
            }
        }
    }
}
