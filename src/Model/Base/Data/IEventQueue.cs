using System;

namespace Assets.Model.Base.Data
{
    /// <summary>
    /// A queue of tagged actions that one thread runs later; the tag names the action in the log
    /// when it throws.
    /// </summary>
    public interface IEventQueue
    {
        void Enqueue(string tag, Action a);
        void Enqueue<TArg0>(string tag, Action<TArg0> a, TArg0 arg0);
        void Enqueue<TArg0, TArg1>(string tag, Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1);
        void Enqueue<TArg0, TArg1, TArg2>(string tag, Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1, TArg2 arg2);
        void Enqueue<TArg0, TArg1, TArg2, TArg3>(string tag, Action<TArg0, TArg1, TArg2, TArg3> a, TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3);
    }
}
