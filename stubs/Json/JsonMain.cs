// Stands in for the Json library's JsonMain: reads and writes JSON through Newtonsoft.Json, honouring
// [Json("key")] and [JsonSkip]. The game calls it as JsonMain (no using, so it sits in the global
// namespace), as Json.JsonMain, and as the extension methods text.FromJsonStr<T>() / value.ToJsonStr().
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Public fields and properties are written under their own names, members marked [Json] (public or
/// not) under the key, [JsonSkip] members not at all. Enums are numbers. A document that does not
/// parse throws Json.Core.JsonException.
/// </summary>
public static class JsonMain
{
    /// <summary>
    /// Gets the warnings: members of a document that the target type does not have.
    /// </summary>
    public static Action<string> WarningOccured;

    private static readonly JsonSerializerSettings Quiet = CreateSettings(false);
    private static readonly JsonSerializerSettings Warning = CreateSettings(true);

    /// <summary>
    /// An empty or null text gives default(T). Warnings go to WarningOccured when warnings is true.
    /// </summary>
    public static T FromJsonStr<T>(this string json, bool warnings = true)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default(T);
        }

        try
        {
            return JsonConvert.DeserializeObject<T>(json, warnings ? Warning : Quiet);
        }
        catch (Newtonsoft.Json.JsonException e)
        {
            throw new Json.Core.JsonException("Failed to read JSON as " + typeof(T).FullName + ": " + e.Message, e);
        }
    }

    /// <summary>
    /// Writes one line of JSON; writing raises no warnings, so warnings changes nothing.
    /// </summary>
    public static string ToJsonStr(this object value, bool warnings = true)
    {
        return JsonConvert.SerializeObject(value, Quiet);
    }

    private static JsonSerializerSettings CreateSettings(bool warnings)
    {
        var settings = new JsonSerializerSettings
        {
            ContractResolver = new ContractResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            // Read-only members (computed getters) are left alone, and a read value replaces the
            // one a constructor or initializer put there.
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        if (warnings)
        {
            settings.MissingMemberHandling = MissingMemberHandling.Error;
            settings.Error = OnError;
        }
        return settings;
    }

    private static void OnError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
    {
        var e = args.ErrorContext.Error;
        if (e is JsonSerializationException && e.Message.StartsWith("Could not find member"))
        {
            args.ErrorContext.Handled = true;
            var warning = WarningOccured;
            if (warning != null)
            {
                warning(e.Message);
            }
        }
    }

    private class ContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = base.GetSerializableMembers(objectType);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var member in type.GetMembers(flags))
                {
                    if ((member is FieldInfo || member is PropertyInfo) && member.IsDefined(typeof(Json.JsonAttribute), true))
                    {
                        members.Add(member);
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// A class without a parameterless constructor (e.g. UserNote, read from the server) is made
        /// without running a constructor, and its members are then read; no constructor is guessed.
        /// </summary>
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.IsDefined(typeof(Json.JsonSkipAttribute), true))
            {
                property.Ignored = true;
                return property;
            }

            var json = (Json.JsonAttribute)member.GetCustomAttribute(typeof(Json.JsonAttribute), true);
            if (json != null && json.Key != null)
            {
                property.PropertyName = json.Key;
            }

            var field = member as FieldInfo;
            var prop = member as PropertyInfo;
            property.Readable = field != null || prop.GetGetMethod(true) != null;
            property.Writable = field != null ? !field.IsInitOnly : prop.GetSetMethod(true) != null;
            return property;
        }
    }
}

namespace Json
{
    /// <summary>
    /// The same reading and writing, called as Json.JsonMain.
    /// </summary>
    public static class JsonMain
    {
        public static T FromJsonStr<T>(string json, bool warnings = true)
        {
            return global::JsonMain.FromJsonStr<T>(json, warnings);
        }

        public static string ToJsonStr(object value, bool warnings = true)
        {
            return global::JsonMain.ToJsonStr(value, warnings);
        }
    }
}
