using System.Collections.Generic;
using UnityEngine;
using pellaNo.Web;

namespace pellaNo.Manager
{
	/// <summary>
	/// Keeps the asset bundles the load sequence downloaded, by url and version, and looks assets up
	/// in them by name, so a bundle copy can replace a built-in asset. No bundle holds any asset
	/// here, so every lookup answers null and the callers fall back to their own asset.
	/// </summary>
	public class gtAssetBundleManager
	{
		static readonly List<gtBundleDef> loadedBundleDefs = new List<gtBundleDef>();
		static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();

		public static void AddBundle(gtBundleDef bundleDef, AssetBundle bundle)
		{
			if (bundleDef == null)
			{
				return;
			}

			if (HasBundle(bundleDef.url, bundleDef.version))
			{
				gtLogger.LogWarning("softupdate", "Bundle {0} version {1} is already loaded.", bundleDef.url, bundleDef.version);
				return;
			}

			loadedBundleDefs.Add(bundleDef);
			loadedBundles.Add(bundle);
		}

		public static bool HasBundle(string url, int version)
		{
			for (int i = 0; i < loadedBundleDefs.Count; ++i)
			{
				if (loadedBundleDefs[i].version == version && string.Equals(loadedBundleDefs[i].url, url, System.StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The urls of the loaded bundles, in load order.
		/// </summary>
		public static string[] GetBundleNames()
		{
			string[] names = new string[loadedBundleDefs.Count];
			for (int i = 0; i < names.Length; ++i)
			{
				names[i] = loadedBundleDefs[i].url;
			}

			return names;
		}

		/// <summary>
		/// The asset of that name from a loaded bundle, or null when no bundle holds it (always,
		/// here: bundles carry no assets).
		/// </summary>
		public static T LoadFile<T>(string fileName) where T : Object
		{
			return null;
		}

		public static T LoadFile<T>(AssetPath path) where T : Object
		{
			return path == null ? null : LoadFile<T>(path.ToString());
		}

		public static void UnloadAll()
		{
			loadedBundleDefs.Clear();
			loadedBundles.Clear();
		}
	}
}
