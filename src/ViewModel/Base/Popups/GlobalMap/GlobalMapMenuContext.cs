/*
 * Generic base for global map menus, where the popup state is the note itself. Set stores the note
 * and raises NoteChanged when the reference differs from the stored one. Refresh clears the flag,
 * so a subclass must read NoteChanged before it calls base.Refresh. NoteId is -1 while no note is
 * stored.
 */
namespace Assets.ViewModel.Base.Popups.GlobalMap
{
  using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Misc;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;

  public class GlobalMapMenuContext<TNote> : PopupContextRefreshable<TNote>
    where TNote : class, INote<long>
  {
    protected TNote Note;

    public bool NoteChanged { get; private set; }

    public long NoteId { get { return this.Note == null ? -1 : this.Note.Id; } }

    public GlobalMapMenuContext()
      : base()
    {
    }

    /// <summary>
    /// Sealed, so every subclass routes its state through Set(TNote) and the change tracking there.
    /// </summary>
    protected sealed override void Set()
    {
      base.Set();
      this.Set(this.CurrentState);
    }

    public virtual void Set(TNote value)
    {
      // Reference equality: passing the same instance again leaves NoteChanged as it was.
      if (this.Note == value) return;

      this.NoteChanged = true;
      this.Note = value;
    }

    protected override void Refresh(UserReadContext user)
    {
      if (this.NoteChanged)
      {
        this.NoteChanged = false;
      }
    }
  }
}
