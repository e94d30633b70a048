/*
 * Contract for updating an object from another T inside a UserEditContext, plus an int hash.
 */
namespace Assets.Model.Base.Gameplay
{
    public interface IUpdatable<T>
    {
        void Update(UserEditContext user, T other);

        int CalcHash();
    }
}
