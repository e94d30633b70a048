using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Bundles
{
    public class Manifest
    {
        /// <summary>
        /// Version and UrlSuffix have no json key, so their names are used for mapping.
        /// </summary>
        public string Version;
        [JsonAttribute("u")]
        public string BundlesUrl;
        public string UrlSuffix;
        [JsonAttribute("l")]
        public string DefaultLocale;
        [JsonAttribute("f")]
        public bool UseRequiredOnFirstLogin;
        [JsonAttribute("b")]
        public List<Bundle> Bundles;
        [JsonAttribute("p")]
        public List<string> OptionalBundles;
        [JsonAttribute("r")]
        public List<string> RequiredBundles;

        public Manifest()
        { }

        /// <summary>
        /// Copies each list into a new one, but the Bundle objects in it are shared with the
        /// source. Any null list in the source makes this throw.
        /// </summary>
        public Manifest(Manifest manifest)
        {
            Version = manifest.Version;
            BundlesUrl = manifest.BundlesUrl;
            DefaultLocale = manifest.DefaultLocale;
            UrlSuffix = manifest.UrlSuffix;
            UseRequiredOnFirstLogin = manifest.UseRequiredOnFirstLogin;
            OptionalBundles = new List<string>(manifest.OptionalBundles);
            RequiredBundles= new List<string>(manifest.RequiredBundles);
            Bundles = new List<Bundle>(manifest.Bundles);
        }

    }
}
