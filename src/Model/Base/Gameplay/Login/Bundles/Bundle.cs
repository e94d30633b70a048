/*
 * Holds a bundle's metadata as read from short JSON keys, including its asset list, its locale
 * list and the names of its parent bundles. Helpers answer whether the bundle has any locale and
 * whether a given one is listed, and equality compares all fields, with each list checked through
 * NullableSequanceEquals.
 */
using System;
using System.Collections.Generic;
using Assets.Common.Extensions;
using Assets.Utils.Attributes;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Bundles
{
    public class Bundle: IEquatable<Bundle>
    {
        [Json("g")]
        public Groups Group;
        [Json("n")]
        public string Name;
        [Json("v")]
        public int Version;
        [Json("p")]
        public int Priority;
        [Json("a")]
        public List<Asset> Assets;
        [Json("d")]
        public List<LocaleInfo> Locales;
        [Json("do")]
        public List<string> ParentBundles;

        public bool IsLocalized
        {
            get { return Locales != null && Locales.Count > 0; }
        }

        public bool LocaleExists(string locale)
        {
            // A null locale or a missing Locales list gives false instead of throwing; matching
            // ignores case, so "EN" finds an entry "en".
            if (locale == null || Locales == null) return false;
            return Locales.Exists(i => string.Equals(i.Locale, locale, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            // Missing lists print as zero counts, e.g. "0 assets".
            return string.Format("Bundle '{0}'[v{1}], {2} assets, {3} parents", Name, Version, Assets != null ? Assets.Count : 0, ParentBundles != null ? ParentBundles.Count : 0);
        }

        public enum Groups
        {
            Standard,
            Animation,
            Sound,
            News,
        }

        public bool Equals(Bundle other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Assets.NullableSequanceEquals(other.Assets) && Group == other.Group && Locales.NullableSequanceEquals(other.Locales) && string.Equals(Name, other.Name) && ParentBundles.NullableSequanceEquals(other.ParentBundles) && Priority == other.Priority && Version == other.Version;
        }
    }
}
