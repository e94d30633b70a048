/*
 * Stores one full base manifest (the inherited fields) plus a dictionary of diffs keyed by version
 * string, and rebuilds a later version by copying the base and applying diffs in ascending version
 * order up to the requested one. AddDiff runs the pipeline: GetVersion finds the state at a
 * version, GetDiff compares it with the incoming manifest, and the result is applied to the base,
 * merged into an existing diff with MergeDiffs, or stored as a new entry. RaiseBaseVersion folds
 * leading diffs into the base. _version mirrors Version, and _orderedDiffVersions is a sorted key
 * cache that ResetOrderedKeys clears after each change to the Diffs keys. Version must be set
 * before the methods that call _version.CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Login.Bundles
{
    public class VersionedManifest : Manifest
    {
        /// <summary>
        /// Parsed copy of Version used for comparisons; a null assignment to Version leaves it at
        /// its previous value.
        /// </summary>
        private ClientVersion _version;

        /// <summary>
        /// Each value's Version equals its key; the Diffs setter and ChangeVersion keep this so.
        /// </summary>
        private Dictionary<string, Diff> _diffs;

        /// <summary>
        /// Diff keys sorted by parsed ClientVersion; null means stale, and OrderedDiffVersions
        /// rebuilds it on the next read.
        /// </summary>
        private List<string> _orderedDiffVersions;

        public VersionedManifest()
        {
        }

        /// <summary>
        /// Hides Manifest.Version so that setting it through this type also reparses _version; code
        /// that sets Version through a Manifest reference skips that step.
        /// </summary>
        [Json.Json("v")]
        public new string Version
        {
            get { return base.Version; }
            set
            {
                base.Version = value;
                if (value != null) _version = ClientVersion.Parse(value, true);
            }
        }

        [Json.Json("d")]
        public Dictionary<string, Diff> Diffs
        {
            get { return _diffs; }
            set
            {
                _diffs = value;

                if (_diffs != null)
                {
                    // Diff.Version is taken from the dictionary key here rather than read from
                    // each entry.
                    foreach (var diff in _diffs) diff.Value.Version = diff.Key;
                }

                ResetOrderedKeys();
            }
        }

        /// <summary>
        /// Base version first, then diff versions ascending; AddDiff rejects diffs below the base,
        /// so the sequence stays in ascending order.
        /// </summary>
        public IEnumerable<string> OrderedVersions
        {
            get
            {
                yield return Version;
                foreach (var version in OrderedDiffVersions)
                {
                    yield return version;
                }
            }
        }

        public IEnumerable<string> OrderedDiffVersions
        {
            get
            {
                if (_orderedDiffVersions != null)
                {
                    return _orderedDiffVersions;
                }

                _orderedDiffVersions = new List<string>();

                if (Diffs != null)
                {
                    // Sorted by parsed ClientVersion rather than by string order.
                    _orderedDiffVersions.AddRange(Diffs.Keys.OrderBy(k => ClientVersion.Parse(k, true)).ToList());
                }

                return _orderedDiffVersions;
            }
        }

        public bool RaiseBaseVersion(string version)
        {
            ClientVersion clientVersion;
            // An unparsable string returns false instead of throwing.
            return !ClientVersion.TryParse(version, out clientVersion) ? false : RaiseBaseVersion(clientVersion);
        }

        /// <summary>
        /// Returns false when version is null, equals the base, there are no diffs, or no diff key
        /// matches it exactly. Otherwise every diff at or below it is applied to the base in
        /// ascending order and then removed. Example: base 1.0 with diffs 1.1, 1.2, 1.3; raising to
        /// 1.2 applies 1.1 then 1.2, and leaves base 1.2 with diff 1.3.
        /// </summary>
        public bool RaiseBaseVersion(ClientVersion version)
        {
            if (version == null) return false;
            if (_version.CompareTo(version) == 0) return false;
            if (Diffs == null || Diffs.Count == 0) return false;
            // A snapshot list, so the loop can remove entries from Diffs while iterating.
            var keys = OrderedDiffVersions.ToList();
            if (keys.FirstOrDefault(v => version.CompareTo(ClientVersion.Parse(v, true)) == 0) == null) return false;

            foreach (var key in keys.Where(v => version.CompareTo(ClientVersion.Parse(v, true)) >= 0))
            {
                ApplyDiff(this, Diffs[key]);
                // ApplyDiff sets Version through a Manifest reference, which reaches only the base
                // property; reassigning here brings _version back in step.
                Version = base.Version;
                Diffs.Remove(key);
                ResetOrderedKeys();
            }

            return true;
        }

        /// <summary>
        /// Renames an existing version, either the base or a diff key, to newVersion. Returns null
        /// for null arguments, for an unknown oldVersion, or when the new name would leave its
        /// place in the order. Returns oldVersion when both compare equal.
        /// </summary>
        private string ChangeVersion(string oldVersion, string newVersion)
        {
            if (oldVersion == null || newVersion == null) return null;
            if (ClientVersion.CompareTo(oldVersion, newVersion) == 0) return oldVersion;
            if (OrderedVersions.FirstOrDefault(v => ClientVersion.CompareTo(v, oldVersion) == 0) == null) return null;
            if (!CheckBounds(oldVersion, newVersion, OrderedVersions)) return null;

            newVersion = ClientVersion.ToFullVersionString(newVersion);
            // Renaming the base only needs the Version setter; a diff must be moved to a new key,
            // and its own Version updated to match.
            if (ClientVersion.CompareTo(oldVersion, Version) == 0)
            {
                Version = newVersion;
            }
            else
            {
                var oldKey = Diffs.Keys.First(k => ClientVersion.CompareTo(k, oldVersion) == 0);
                var diff = Diffs[oldKey];
                diff.Version = newVersion;
                Diffs[newVersion] = diff;
                Diffs.Remove(oldKey);
                ResetOrderedKeys();
            }

            return newVersion;
        }

        /// <summary>
        /// Finds the nearest versions below and above oldVersion, then requires newVersion to lie
        /// strictly between them. orderedVersions must be ascending. Example: with 1.0, 1.2 and
        /// 1.4, moving 1.2 to 1.3 passes, while moving it to 1.4 or to 1.0 fails.
        /// </summary>
        public static bool CheckBounds(string oldVersion, string newVersion, IEnumerable<string> orderedVersions)
        {
            var versions = orderedVersions.ToList();
            var prev = versions.LastOrDefault(v => ClientVersion.CompareTo(v, oldVersion) < 0);
            var next = versions.FirstOrDefault(v => ClientVersion.CompareTo(v, oldVersion) > 0);
            if ((prev != null && ClientVersion.CompareTo(prev, newVersion) >= 0) ||
                (next != null && ClientVersion.CompareTo(next, newVersion) <= 0)) return false;
            return true;
        }

        /// <summary>
        /// Records manifest as the content of a version. When oldVersion is given and differs, that
        /// existing version is renamed to manifest.Version first. The change is stored against the
        /// state already reachable at that version. Note that the argument's Version is normalized
        /// in place.
        /// </summary>
        public void AddDiff(Manifest manifest, string oldVersion = null)
        {
            if (manifest == null) throw new ArgumentNullException("manifest", "Manifest is NULL!");
            manifest.Version = ClientVersion.ToFullVersionString(manifest.Version);
            var targetVersion = oldVersion ?? manifest.Version;
            var needRename = oldVersion != null && ClientVersion.CompareTo(oldVersion, manifest.Version) != 0;
            // Checked before any rename, so it reports whether the version named by the caller
            // already exists.
            var isContains = OrderedVersions.FirstOrDefault(v => ClientVersion.CompareTo(v, targetVersion) == 0) != null;
            if (!isContains && needRename)
                throw new ArgumentException("Have no reason change version that isn't contains!");
            if (needRename)
            {
                targetVersion = ChangeVersion(oldVersion, manifest.Version);
                if (targetVersion == null) throw new InvalidOperationException("Can't change diff version!");
                // The renamed key is normalized by ChangeVersion, and the manifest is given the
                // same string so that its diff's Version matches the key.
                manifest.Version = targetVersion;
                ResetOrderedKeys();
            }

            // For a version not yet stored, this is the state after every diff below it, so the
            // new diff holds only changes relative to its predecessor.
            var currentVersion = GetVersion(targetVersion);
            if (currentVersion == null)
                throw new InvalidOperationException(string.Format("Can't get {0} version!", oldVersion));

            var version = ClientVersion.Parse(targetVersion, true);
            if (version.CompareTo(_version) < 0)
                throw new InvalidOperationException(
                    "Invalid manifest version! Manifest version can't be less than lowest version.");
            var diff = GetDiff(currentVersion, manifest);
            // A diff at the base version is folded into the base directly, never stored in Diffs.
            if (version.CompareTo(_version) == 0)
            {
                ApplyDiff(this, diff);
                return;
            }

            if (Diffs == null)
            {
                Diffs = new Dictionary<string, Diff>();
            }

            if (isContains)
            {
                // Both diffs carry targetVersion, as MergeDiffs requires. The existing diff is
                // relative to the previous version, and the new one to the state after it, so
                // merging keeps a single step.
                Diffs[targetVersion] = MergeDiffs(Diffs[targetVersion], diff);
            }
            else
            {
                Diffs.Add(targetVersion, diff);
                ResetOrderedKeys();
            }
        }

        /// <summary>
        /// Only the newest diff can go, since each diff is applied on top of the ones before it;
        /// the base is never removed.
        /// </summary>
        public bool RemoveLastVersion()
        {
            if (Diffs == null || Diffs.Count == 0) return false;
            var latest = OrderedDiffVersions.LastOrDefault();
            if (latest == null) return false;
            var removed = Diffs.Remove(latest);
            if (removed) ResetOrderedKeys();
            return removed;
        }

        public bool RemoveVersion(string version)
        {
            if (Diffs == null || Diffs.Count == 0) return false;
            var latest = OrderedDiffVersions.LastOrDefault();
            // Succeeds only when version is the newest diff; any other version, including the
            // base, returns false.
            if (latest == null || ClientVersion.CompareTo(latest, version) != 0) return false;
            return RemoveLastVersion();
        }

        public Manifest GetVersion(string version)
        {
            ClientVersion clientVersion;
            // Returns null for an unparsable string.
            return !ClientVersion.TryParse(version, out clientVersion) ? null : GetVersion(clientVersion);
        }

        public Manifest GetVersion(ClientVersion version)
        {
            if (version == null) throw new ArgumentNullException("version");
            // Returns this instance itself, not a copy, when there are no diffs or the request is
            // at or below the base, so changes to the result alter the base.
            if (Diffs == null || Diffs.Count == 0 || _version.CompareTo(version) >= 0) return this;
            return ApplyDiffs(version);
        }

        /// <summary>
        /// Starts from a Manifest copy of the base and applies each diff with key at or below
        /// version, in ascending order. Example: base 1.0 with diffs 1.1 and 1.3; asking for 1.2
        /// applies only 1.1, so the result reports the version of the last diff applied, not the
        /// requested one.
        /// </summary>
        private Manifest ApplyDiffs(ClientVersion version)
        {
            var manifest = new Manifest(this);
            if (Diffs == null || Diffs.Count == 0)
            {
                manifest.Version = Version;
                return manifest;
            }

            var keys = OrderedDiffVersions.Where(k => ClientVersion.CompareTo(ClientVersion.Parse(k, true), version) <= 0)
                .ToList();
            if (keys.Count > 0) manifest.Version = ClientVersion.ToFullVersionString(Diffs[keys.Last()].Version);
            return keys.Aggregate(manifest, (current, v) => ApplyDiff(current, Diffs[v]));
        }

        /// <summary>
        /// Mutates and returns the given manifest. UseRequiredOnFirstLogin is always overwritten,
        /// while the URL and locale change only when the diff has a value. Bundles are matched by
        /// name: deletions remove the first match, and new bundles replace it or are appended.
        /// Deletions run before additions in each group.
        /// </summary>
        private Manifest ApplyDiff(Manifest manifest, Diff diff)
        {
            manifest.Version = diff.Version;
            manifest.UseRequiredOnFirstLogin = diff.UseRequiredOnFirstLogin;
            if (diff.BundlesUrl != null) manifest.BundlesUrl = diff.BundlesUrl;
            if (diff.DefaultLocale != null) manifest.DefaultLocale = diff.DefaultLocale;

            if (diff.DeletedBundles != null)
            {
                foreach (var bundle in diff.DeletedBundles)
                {
                    var index = manifest.Bundles.FindIndex(b => b.Name == bundle);
                    if (index != -1) manifest.Bundles.RemoveAt(index);
                }
            }

            if (diff.Bundles != null)
            {
                foreach (var newBundle in diff.Bundles)
                {
                    var index = manifest.Bundles.FindIndex(b => b.Name == newBundle.Name);
                    if (index >= 0)
                        manifest.Bundles[index] = newBundle;
                    else manifest.Bundles.Add(newBundle);
                }
            }

            if (diff.DeletedOptionalBundles != null)
            {
                foreach (var bundle in diff.DeletedOptionalBundles)
                {
                    manifest.OptionalBundles.Remove(bundle);
                }
            }

            if (diff.AddedOptionalBundles != null)
            {
                foreach (var bundle in diff.AddedOptionalBundles)
                {
                    manifest.OptionalBundles.Add(bundle);
                }
            }

            if (diff.DeletedRequiredBundles != null)
            {
                foreach (var bundle in diff.DeletedRequiredBundles)
                {
                    manifest.RequiredBundles.Remove(bundle);
                }
            }

            if (diff.AddedRequiredBundles != null)
            {
                foreach (var bundle in diff.AddedRequiredBundles)
                {
                    manifest.RequiredBundles.Add(bundle);
                }
            }

            return manifest;
        }

        /// <summary>
        /// Bundle lists are compared by Bundle equality and by name. The optional and required
        /// lists are compared as set differences with their common part. The resulting lists are
        /// never null, which MergeDiffs relies on for its newDiff argument.
        /// </summary>
        private Diff GetDiff(Manifest oldManifest, Manifest newManifest)
        {
            var diff = new Diff();
            if (oldManifest == null || newManifest == null)
                throw new NullReferenceException(string.Format("{0} manifest is NULL",
                    oldManifest != null ? "New" : "Old"));
            if (ClientVersion.CompareTo(oldManifest.Version, newManifest.Version) > 0)
                throw new ArgumentException("Old manifest have greater version than new manifest!");

            diff.Version = newManifest.Version;

            if (oldManifest.BundlesUrl != newManifest.BundlesUrl) diff.BundlesUrl = newManifest.BundlesUrl;
            if (oldManifest.DefaultLocale != newManifest.DefaultLocale) diff.DefaultLocale = newManifest.DefaultLocale;
            diff.UseRequiredOnFirstLogin = newManifest.UseRequiredOnFirstLogin;

            // Except uses Bundle equality, so this also lists the names of changed bundles; the
            // loop below takes those back out. Example: old {A1, B} and new {A2, C} give deleted
            // [A, B], then A changes and C is new, ending with Bundles [A2, C] and DeletedBundles
            // [B].
            var deleted = oldManifest.Bundles.Except(newManifest.Bundles).Select(b => b.Name);

            diff.DeletedBundles = new List<string>(deleted);
            diff.Bundles = new List<Bundle>();

            foreach (var bundle in newManifest.Bundles)
            {
                var old = oldManifest.Bundles.FirstOrDefault(b => b.Name == bundle.Name);

                if (old == null)
                {
                    diff.Bundles.Add(bundle);
                    continue;
                }

                if (!old.Equals(bundle))
                {
                    diff.Bundles.Add(bundle);

                    var removeIndex = diff.DeletedBundles.FindIndex(b => b == bundle.Name);
                    if (removeIndex != -1) diff.DeletedBundles.RemoveAt(removeIndex);
                }
            }

            // Also added to and deleted from the lists are items present in only one side; items
            // in both sides appear in neither list.
            var commonOptional = oldManifest.OptionalBundles.Intersect(newManifest.OptionalBundles).ToList();
            diff.AddedOptionalBundles = newManifest.OptionalBundles.Except(commonOptional).ToList();
            diff.DeletedOptionalBundles = oldManifest.OptionalBundles.Except(commonOptional).ToList();

            var commonRequired = oldManifest.RequiredBundles.Intersect(newManifest.RequiredBundles).ToList();
            diff.AddedRequiredBundles = newManifest.RequiredBundles.Except(commonRequired).ToList();
            diff.DeletedRequiredBundles = oldManifest.RequiredBundles.Except(commonRequired).ToList();

            return diff;
        }

        /// <summary>
        /// Combines an earlier and a later diff for the same version into one diff that has the
        /// same effect as applying both in turn. The later diff wins for the URL and locale when it
        /// has them, and always wins for the flag. Copies of the older lists are built, so oldDiff
        /// itself is left unchanged. newDiff must have all lists set.
        /// </summary>
        private Diff MergeDiffs(Diff oldDiff, Diff newDiff)
        {
            var diff = new Diff();
            if (ClientVersion.CompareTo(oldDiff.Version, newDiff.Version) != 0)
                throw new ArgumentException("Invalid diff version! Diffs' version must be equal.");

            diff.Version = oldDiff.Version;
            diff.BundlesUrl = newDiff.BundlesUrl ?? oldDiff.BundlesUrl;
            diff.DefaultLocale = newDiff.DefaultLocale ?? oldDiff.DefaultLocale;
            diff.UseRequiredOnFirstLogin = newDiff.UseRequiredOnFirstLogin;
            diff.Bundles = oldDiff.Bundles != null ? new List<Bundle>(oldDiff.Bundles) : new List<Bundle>();
            diff.DeletedBundles = oldDiff.DeletedBundles != null
                ? new List<string>(oldDiff.DeletedBundles)
                : new List<string>();

            // Remove bundles that cease to exist in last version of this diff.
            var intersectionDelete = diff.Bundles.Select(b => b.Name).Intersect(newDiff.DeletedBundles).ToList();
            foreach (var bundleName in intersectionDelete)
            {
                diff.Bundles.RemoveAll(b => b.Name == bundleName);
            }

            // Remove exists in last version bundles from deleted list.
            var intersectionDeleted = diff.DeletedBundles.Intersect(newDiff.Bundles.Select(b => b.Name)).ToList();
            foreach (var bundleName in intersectionDeleted)
            {
                diff.DeletedBundles.RemoveAll(b => b == bundleName);
            }

            // Skips names that were just cancelled against a bundle added by the older diff; the
            // remaining ones are appended without duplicates.
            foreach (var bundle in newDiff.DeletedBundles.Except(intersectionDelete))
            {
                if (diff.DeletedBundles.FirstOrDefault(b => b == bundle) == null)
                {
                    diff.DeletedBundles.Add(bundle);
                }
            }

            // A later bundle with the same name replaces the earlier one.
            foreach (var bundle in newDiff.Bundles)
            {
                var index = diff.Bundles.FindIndex(b => b.Name == bundle.Name);
                if (index == -1)
                {
                    diff.Bundles.Add(bundle);
                }
                else
                {
                    diff.Bundles[index] = bundle;
                }
            }

            diff.AddedOptionalBundles = oldDiff.AddedOptionalBundles != null
                ? new List<string>(oldDiff.AddedOptionalBundles)
                : new List<string>();
            diff.DeletedOptionalBundles = oldDiff.DeletedOptionalBundles != null
                ? new List<string>(oldDiff.DeletedOptionalBundles)
                : new List<string>();

            // Example: older diff adds "a", later diff deletes "a"; the two cancel, so "a" ends up
            // in neither list.
            intersectionDelete = diff.AddedOptionalBundles.Intersect(newDiff.DeletedOptionalBundles).ToList();
            foreach (var deleted in intersectionDelete)
            {
                diff.AddedOptionalBundles.RemoveAll(b => b == deleted);
            }

            intersectionDeleted = diff.DeletedOptionalBundles.Intersect(newDiff.AddedOptionalBundles).ToList();
            foreach (var deleted in intersectionDeleted)
            {
                diff.DeletedOptionalBundles.RemoveAll(b => b == deleted);
            }

            // Additions that only undid an older deletion are already handled by the removal above
            // and are not listed as added.
            foreach (var bundle in newDiff.AddedOptionalBundles.Except(intersectionDeleted))
            {
                if (diff.AddedOptionalBundles.FirstOrDefault(b => b == bundle) == null)
                {
                    diff.AddedOptionalBundles.Add(bundle);
                }
            }

            foreach (var bundle in newDiff.DeletedOptionalBundles.Except(intersectionDelete))
            {
                if (diff.DeletedOptionalBundles.FirstOrDefault(b => b == bundle) == null)
                {
                    diff.DeletedOptionalBundles.Add(bundle);
                }
            }

            diff.AddedRequiredBundles = oldDiff.AddedRequiredBundles != null
                ? new List<string>(oldDiff.AddedRequiredBundles)
                : new List<string>();
            diff.DeletedRequiredBundles = oldDiff.DeletedRequiredBundles != null
                ? new List<string>(oldDiff.DeletedRequiredBundles)
                : new List<string>();

            // Same cancel-then-append steps as for the optional bundles, applied to the required
            // lists.
            intersectionDelete = diff.AddedRequiredBundles.Intersect(newDiff.DeletedRequiredBundles).ToList();
            foreach (var deleted in intersectionDelete)
            {
                diff.AddedRequiredBundles.RemoveAll(b => b == deleted);
            }

            intersectionDeleted = diff.DeletedRequiredBundles.Intersect(newDiff.AddedRequiredBundles).ToList();
            foreach (var deleted in intersectionDeleted)
            {
                diff.DeletedRequiredBundles.RemoveAll(b => b == deleted);
            }

            foreach (var bundle in newDiff.AddedRequiredBundles.Except(intersectionDeleted))
            {
                if (diff.AddedRequiredBundles.FirstOrDefault(b => b == bundle) == null)
                {
                    diff.AddedRequiredBundles.Add(bundle);
                }
            }

            foreach (var bundle in newDiff.DeletedRequiredBundles.Except(intersectionDelete))
            {
                if (diff.DeletedRequiredBundles.FirstOrDefault(b => b == bundle) == null)
                {
                    diff.DeletedRequiredBundles.Add(bundle);
                }
            }

            return diff;
        }

        /// <summary>
        /// Must follow every change to the Diffs keys, or OrderedDiffVersions keeps returning the
        /// old order.
        /// </summary>
        private void ResetOrderedKeys()
        {
            _orderedDiffVersions = null;
        }

        /// <summary>
        /// Changes that turn the previous version's manifest into this version's manifest. Version
        /// has no Json attribute here; the Diffs setter fills it from the key.
        /// </summary>
        public class Diff
        {
            public string Version;

            [Json.Json("u")]
            public string BundlesUrl;

            [Json.Json("l")]
            public string DefaultLocale;

            /// <summary>
            /// Applied unconditionally by ApplyDiff, unlike the URL and locale, which are null when
            /// unchanged.
            /// </summary>
            [Json.Json("f")]
            public bool UseRequiredOnFirstLogin;

            [Json.Json("b")]
            public List<Bundle> Bundles;

            /// <summary>
            /// Bundle names to remove; changed bundles appear in Bundles instead.
            /// </summary>
            [Json.Json("d")]
            public List<string> DeletedBundles;

            [Json.Json("aob")]
            public List<string> AddedOptionalBundles;

            [Json.Json("dob")]
            public List<string> DeletedOptionalBundles;

            [Json.Json("arb")]
            public List<string> AddedRequiredBundles;

            [Json.Json("drb")]
            public List<string> DeletedRequiredBundles;
        }
    }
}
