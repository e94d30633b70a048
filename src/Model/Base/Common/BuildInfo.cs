/*
 * Attribute placed on an assembly or class to carry a texture compression name and a build tag.
 * Initialize scans the loaded assemblies in AppDomain order, takes the first BuildInfo attribute
 * found on an assembly, and copies its fields into the static properties. These properties stay
 * null until Initialize runs, and also when no assembly carries the attribute.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Common {
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
	public class BuildInfo : Attribute {

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public string TextureCompression;
		public string Tag;

		public static string TextureCompressionType { get; private set; }
		public static string BuildTag { get; private set; }
		public static BuildInfo Current { get; private set; }

		public static void Initialize() {
		    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
		        var attributes = assembly.GetCustomAttributes(typeof (BuildInfo), false);
                if (attributes.Length > 0)
                {
                    Current = (BuildInfo)attributes[0];
                    break;
                }
		    }
		    

		    // Null fields are logged as "null" but stored as null.
		    if (Current != null) {
				TextureCompressionType = Current.TextureCompression;
				BuildTag = Current.Tag;
				Log.InfoFormat("BuildInfo initialized. Compression type: '{0}', BuildTag: '{1}'",
							   TextureCompressionType ?? "null",
							   BuildTag ?? "null");
			} else {
				Log.Warn("BuildInfo initialized. No data found");
			}
		}
	}
}
