using System;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    /// <summary>
    /// Names a troop item member for the binding documentation. It has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
