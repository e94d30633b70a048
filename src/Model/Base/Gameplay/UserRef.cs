namespace Assets.Model.Base.Gameplay
{
    /// <summary>
    /// A reference to an object inside a user's state. User refreshes update such objects in
    /// place, so the reference stays valid across them; read through another user it gives null.
    /// </summary>
    public struct UserRef<T> where T : class, IUpdatable<T>
    {
        private UserWrapper _owner;
        private T _value;

        public UserRef(UserReadContext user, T value) : this()
        {
            Set(user, value);
        }

        public bool IsNull
        {
            get { return _value == null; }
        }

        /// <summary>
        /// The referenced object, without checking whose user it belongs to.
        /// </summary>
        public T Current
        {
            get { return _value; }
        }

        /// <summary>
        /// Null when the reference was taken from another user's context; a reference taken
        /// without a context answers any user.
        /// </summary>
        public T Get(UserReadContext user)
        {
            if (_owner != null && user != null && user.Wrapper != _owner)
                return null;
            return _value;
        }

        public void Set(UserReadContext user, T value)
        {
            _owner = value == null || user == null ? null : user.Wrapper;
            _value = value;
        }

        public void Reset()
        {
            _owner = null;
            _value = null;
        }

        public static bool operator ==(UserRef<T> a, UserRef<T> b)
        {
            return a._owner == b._owner && a._value == b._value;
        }

        public static bool operator !=(UserRef<T> a, UserRef<T> b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is UserRef<T> && this == (UserRef<T>)obj;
        }

        public override int GetHashCode()
        {
            return _value == null ? 0 : _value.GetHashCode();
        }
    }

    public static class UserRef
    {
        public static UserRef<T> Make<T>(UserReadContext user, T value) where T : class, IUpdatable<T>
        {
            return new UserRef<T>(user, value);
        }
    }
}
