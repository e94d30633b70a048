using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
    /// <summary>
    /// The child contexts of a context: the values of its public instance fields that are
    /// contexts, read at each Enable, so fields set after construction are found too. Contexts
    /// held by a tabs context among them are left to it, which switches on only the shown tab.
    /// Disable switches off the children that the last Enable switched on.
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
            var children = _owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => typeof(IContext).IsAssignableFrom(f.FieldType) && !_ignored.Contains(f.Name))
                .Select(f => f.GetValue(_owner) as IContext)
                .Where(c => c != null && !ReferenceEquals(c, _owner))
                .Distinct()
                .ToList();

            var tabbed = children.OfType<Tabs.TabsContext>().SelectMany(t => t).ToList();
            return children.Where(c => !tabbed.Contains(c));
        }
    }
}
