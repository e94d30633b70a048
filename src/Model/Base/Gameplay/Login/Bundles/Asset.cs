/*
 * Holds one bundle entry (a name, a kind and extra info) under one-letter JSON keys, and treats
 * two entries as equal when all three match.
 */
using System;
using Assets.Utils.Attributes;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Bundles
{
    public class Asset : IEquatable<Asset>
    {
        [Json("n")]
        public string Name;
        [Json("t")]
        public Types Type;
        [Json("i")]
        public AdditionalInfo Info;

        public enum Types
        {
            GameObject,
            Texture,
            Scene,
        }

        public bool Equals(Asset other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Info goes through the static object.Equals, which handles either side being null.
            return Equals(Info, other.Info) && string.Equals(Name, other.Name) && Type == other.Type;
        }
    }
}
