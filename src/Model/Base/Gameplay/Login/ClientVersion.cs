/*
 * Parses, compares and formats dotted client versions of the form major.minor or
 * major.minor.build. TryParse splits on dots, requires two or three integer parts and treats a
 * missing build as 0. It stores each successfully parsed string in a static dictionary, so the
 * same text returns the same instance. Parse, IsValidVersion and ToFullVersionString all go
 * through TryParse, and ordering compares major, then minor, then build.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ClientVersion : IEquatable<ClientVersion>, IComparable<ClientVersion>
    {
        /// <summary>
        /// Keyed by the exact input text, so "1.2" and "1.2.0" are separate keys mapping to equal
        /// but distinct instances. Failed parses are not stored.
        /// </summary>
        private static readonly Dictionary<string, ClientVersion> Cache = new Dictionary<string, ClientVersion>();

        public readonly int Major;
        public readonly int Minor;
        public readonly int Build;

        public ClientVersion(int major, int minor, int build = 0)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Always has three parts, unlike ToString: 1.2 prints as 1.2.0.
        /// </summary>
        public string FullStringVersion { get { return string.Format("{0}.{1}.{2}", Major, Minor, Build); } }

        public int CompareTo(ClientVersion other)
        {
            // A null argument sorts after this instance: x.CompareTo(null) is -1.
            if (other == null) return -1;

            int majorComaparison = Major.CompareTo(other.Major);
            if (majorComaparison != 0)
                return majorComaparison;

            int minorComaparison = Minor.CompareTo(other.Minor);
            if (minorComaparison != 0)
                return minorComaparison;

            // Example: for 2.10.0 against 2.9.5 the majors tie and 10 > 9, so the result is
            // positive without looking at the build.
            return Build.CompareTo(other.Build);
        }

        public static int CompareTo(ClientVersion first, ClientVersion second)
        {
            // A null first argument returns -1, even when the second is also null.
            if (first == null) return -1;
            return first.CompareTo(second);
        }

        public static int CompareTo(string first, string second)
        {
            // Parse throws FormatException if either string is invalid.
            return Parse(first).CompareTo(Parse(second));
        }

        public static ClientVersion Parse(string versionStr, bool throwException = true)
        {
            ClientVersion version;
            if (!TryParse(versionStr, out version))
            {
                if (throwException)
                    throw new FormatException("Cannot parse UnityClientVersion");
                return null;
            }
            return version;
        }

        public static bool TryParse(string versionStr, out ClientVersion version)
        {
            version = null;

            if (string.IsNullOrEmpty(versionStr)) return false;

            // cache
            if (Cache.ContainsKey(versionStr))
            {
                version = Cache[versionStr];
                return true;
            }

            string[] versionArr = versionStr.Split('.');
            if (versionArr.Length < 2 || versionArr.Length > 3)
                return false;

            int major;
            if (!int.TryParse(versionArr[0], out major))
                return false;

            int minor;
            if (!int.TryParse(versionArr[1], out minor))
                return false;

            int build = 0;
            if (versionArr.Length == 3 && !int.TryParse(versionArr[2], out build))
                return false;

            version = new ClientVersion(major, minor, build);

            // cache
            Cache[versionStr] = version;

            return true;
        }

        public static bool IsValidVersion(string version)
        {
            ClientVersion unityVersion;
            return TryParse(version, out unityVersion);
        }

        public static string ToFullVersionString(string version)
        {
            ClientVersion unityVersion;
            if (!TryParse(version, out unityVersion))
                return null;

            return unityVersion.FullStringVersion;
        }

        #region Overrides

        public bool Equals(ClientVersion other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Build == other.Build && Major == other.Major && Minor == other.Minor;
        }

        public override int GetHashCode()
        {
            // Based on ToString, which agrees with Equals because equal parts always produce the
            // same text.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            // A zero build is left out: 1.2.0 prints as 1.2, and 1.2.3 stays 1.2.3.
            return Build == 0 ? string.Format("{0}.{1}", Major, Minor) : string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }

        #endregion
    }
}
