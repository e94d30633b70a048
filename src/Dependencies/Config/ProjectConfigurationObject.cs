/*
 * Provides a generic singleton base for ScriptableObject configuration assets, where T is the
 * concrete subclass itself. The first read of Instance loads the asset named after T from a Config
 * folder under Resources. If no asset is found, it falls back to a fresh in-memory instance, and
 * the result is cached. Whether T implements IProjectRuntimeConfig or IProjectEditorConfig decides
 * which loading path applies, and that answer is cached for each closed generic type.
 */
using System;
using System.IO;
using UnityEngine;

namespace Assets.Dependencies.Config
{
	public class ProjectConfigurationObject<T> : ScriptableObject
		where T : ProjectConfigurationObject<T>
	{
		public const string ConfigSubFolder = "Config/";
		public const string ConfigPath = "Resources/Config/";
		public const string EditorConfigPath = "ResourcesStatic/Editor/Config/";

		//Instance Of Current Config
		private static T _instance;

		private static bool? _isRuntimeConfig;
		private static bool? _isEditorConfig;

		#region Constructor

		public ProjectConfigurationObject() {}

		#endregion

		#region Configs Acessors, Identifiers, Etc.

		public static T Instance
		{
			// If LoadInstanceSafe returns null, the field stays null, so every later read tries to
			// load again and logs another error.
			get { return _instance ?? ( _instance = LoadInstanceSafe() ); }
		}

		protected static string AssetName
		{
			get { return typeof( T ).Name; }
		}

		public static bool IsRuntimeConfig
		{
			// The runtime check always runs first, so a type that implements both interfaces is
			// treated as a runtime config.
			get { return _isRuntimeConfig ?? ( _isRuntimeConfig = typeof( IProjectRuntimeConfig ).IsAssignableFrom( typeof( T ) ) ).Value; }
		}

		public static bool IsEditorConfig
		{
			get { return _isEditorConfig ?? ( _isEditorConfig = typeof( IProjectEditorConfig ).IsAssignableFrom( typeof( T ) ) ).Value; }
		}

		protected static void ResetInstance()
		{
			// Uses Unity's object truthiness, so an instance already destroyed on the native side
			// is skipped but the field is still cleared; the true argument allows a loaded asset
			// to be destroyed.
			if ( _instance )
				DestroyImmediate( _instance, true );

			_instance = null;
		}

		#endregion

		#region Utility Methods

		protected static T LoadInstanceSafe()
		{
			try
			{
				return LoadInstance();
			}
			catch ( Exception ex )
			{
				Debug.LogError( "Failed to load isntance of " + AssetName + "\r\n" + ex );
				return null;
			}
		}

		protected static T LoadInstance()
		{
			if ( IsRuntimeConfig )
			{
				// For BuildSettings this gives Config/BuildSettings, a path relative to a
				// Resources folder, which matches the Resources/Config/ folder in ConfigPath.
				var assetPath = ConfigSubFolder + AssetName;

				var result = Resources.Load<T>( assetPath );

				if ( !result )
				{
					result = CreateInstance();
					Debug.Log( "Created Runtime Config instance at " + assetPath, result );
				}

				return result;
			}

			if ( IsEditorConfig )
				throw new InvalidOperationException( "You cannot use Editor project configs in runtime! Type = " + AssetName );

			throw new InvalidOperationException( "Unsupported type for config: " + AssetName );
		}

		protected static T CreateInstance()
		{
			return CreateInstance<T>();
		}

		private static string GetAssetFolderPath()
		{
			if ( IsRuntimeConfig )
				return Path.Combine( Application.dataPath, ConfigPath );

			if ( IsEditorConfig )
				return Path.Combine( Application.dataPath, EditorConfigPath );

			throw new InvalidOperationException( "Unsupported type for config: " + typeof( T ).Name );
		}

		private static string GetAssetFullPath()
		{
			if ( IsRuntimeConfig )
				return Path.Combine( Path.Combine( "Assets", ConfigPath ), AssetName + ".asset" );

			if ( IsEditorConfig )
				return Path.Combine( Path.Combine( "Assets", EditorConfigPath ), AssetName + ".asset" );

			throw new InvalidOperationException( "Unsupported type for config: " + AssetName );
		}

		#endregion

		#region Events

		protected virtual void OnMarkingAsDirty() {}
		protected virtual void OnEnable() {}
		protected virtual void OnDisable() {}
		protected virtual void OnDestroy() {}

		#endregion

		public static void MarkAsDirty() {}
	}
}
