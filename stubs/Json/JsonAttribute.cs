// Stands in for the Json library's member attributes [Json("key")] and [JsonSkip] (namespace Json).
// The game also writes them with no using, so twins in the global namespace derive from these.
using System;

namespace Json
{
    /// <summary>
    /// Serializes the field or property, public or not, under the key (its own name when none is given).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonAttribute : Attribute
    {
        public JsonAttribute()
        {
        }

        public JsonAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }

    /// <summary>
    /// Leaves the field or property out of the JSON both ways.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonSkipAttribute : Attribute
    {
    }
}

/// <summary>
/// The same attribute, seen from every namespace without a using.
/// </summary>
public class JsonAttribute : Json.JsonAttribute
{
    public JsonAttribute()
    {
    }

    public JsonAttribute(string key) : base(key)
    {
    }
}

/// <summary>
/// The same attribute, seen from every namespace without a using.
/// </summary>
public class JsonSkipAttribute : Json.JsonSkipAttribute
{
}
