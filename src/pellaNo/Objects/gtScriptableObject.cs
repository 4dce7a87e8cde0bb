using System;

namespace pellaNo.Objects
{
	/// <summary>
	/// A settings/data asset with one shared instance (gtApplication, gtAnalyticsSettings,
	/// gtStringManager, gtLocalizationManager). Create makes the instance, named after GetAssetName;
	/// Instance does not create it (classes that want that wrap Instance themselves); Destroy drops it.
	/// </summary>
	public class gtScriptableObject<T> : UnityEngine.Object where T : class
	{
		protected static T instance;

		public static T Instance
		{
			get { return instance; }
		}

		public static bool Exists()
		{
			UnityEngine.Object asset = instance as UnityEngine.Object;
			if (!ReferenceEquals(asset, null))
			{
				return asset;
			}

			return instance != null;
		}

		/// <summary>
		/// Makes the shared instance, unless one exists already.
		/// </summary>
		public static void Create()
		{
			if (Exists())
			{
				return;
			}

			T created = (T)Activator.CreateInstance(typeof(T), true);
			gtScriptableObject<T> asset = created as gtScriptableObject<T>;
			if (asset != null)
			{
				asset.name = asset.GetAssetName();
			}

			instance = created;
		}

		public static void Destroy()
		{
			UnityEngine.Object asset = instance as UnityEngine.Object;
			if (asset)
			{
				UnityEngine.Object.Destroy(asset);
			}

			instance = null;
		}

		/// <summary>
		/// The name of the asset that holds the instance's settings.
		/// </summary>
		protected virtual string GetAssetName()
		{
			return typeof(T).Name;
		}
	}
}
