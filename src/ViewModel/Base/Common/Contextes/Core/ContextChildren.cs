using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
    /// <summary>
    /// The child contexts of a context: the values of its instance fields that are contexts, read
    /// at each Enable, so fields set after construction are found too. Disable switches off the
    /// children that the last Enable switched on.
    /// </summary>
    public class ContextChildren
    {
        private readonly object _owner;
        private readonly string[] _ignored;
        private List<IContext> _enabled;

        public ContextChildren(object owner, params string[] ignoredFieldNames)
        {
            _owner = owner;
            _ignored = ignoredFieldNames ?? new string[0];
        }

        public void Enable()
        {
            _enabled = GetChildren().ToList();

            foreach (var child in _enabled)
                child.Enable();
        }

        public void Disable()
        {
            if (_enabled == null) return;

            var children = _enabled;
            _enabled = null;

            foreach (var child in children)
                child.Disable();
        }

        private IEnumerable<IContext> GetChildren()
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

            for (var type = _owner.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags))
                {
                    if (!typeof(IContext).IsAssignableFrom(field.FieldType) || _ignored.Contains(field.Name))
                        continue;

                    var child = field.GetValue(_owner) as IContext;
                    if (child != null && !ReferenceEquals(child, _owner))
                        yield return child;
                }
            }
        }
    }
}
