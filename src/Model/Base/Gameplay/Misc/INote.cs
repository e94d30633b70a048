/*
 * Generic contract for notes that exposes only a read-only key of type TKey.
 */
namespace Assets.Model.Base.Gameplay.Misc

{
    public interface INote<TKey>

    {

        TKey Id { get; }

    }

}
