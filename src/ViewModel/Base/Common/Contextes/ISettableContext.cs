/*
 * Two contexts that are set from a value of T, one of them also taking a user. Because T is marked
 * in, a setter for a base type can be used where a derived type is expected.
 */
using Assets.Model.Base.Gameplay;


namespace Assets.ViewModel.Base.Common.Contextes {
    public interface ISettableContext2<in T> {
        void Set(UserReadContext user, T value);
    }


    public interface ISettableContext<in T> {
        void Set(T value);
    }

}
