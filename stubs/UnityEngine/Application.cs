// Stand-in for Unity's engine type UnityEngine.Application: paths (settable by the player), the platform,
// level loading through a scene hook the player sets, OpenURL (logged) and Quit (a flag).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
	}

	public static class Application
	{
		static string persistentPath;
		static string streamingPath;
		static string pendingLevel;
		static readonly List<string> levelNames = new List<string>();

		/// <summary>
		/// Builds the root objects of the named scene; set by the player. Application.LoadLevel
		/// calls it after destroying the old scene's objects.
		/// </summary>
		public static Action<string> SceneLoader;

		/// <summary>
		/// Set by Quit; the player stops running frames when it reads true.
		/// </summary>
		public static bool HasQuit { get; private set; }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		/// <summary>
		/// The folder of the running program unless the player sets another.
		/// </summary>
		public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

		public static string streamingAssetsPath
		{
			get { return streamingPath ?? Path.Combine(dataPath, "StreamingAssets"); }
			set { streamingPath = value; }
		}

		/// <summary>
		/// Where saves and PlayerPrefs go: a folder under the system temp folder unless the player
		/// sets another (setting it makes PlayerPrefs read that folder's file next).
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
					persistentPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
				Directory.CreateDirectory(persistentPath);
				return persistentPath;
			}
			set
			{
				persistentPath = value;
				PlayerPrefs.Unload();
			}
		}

		public static string loadedLevelName { get; private set; } = "";

		/// <summary>
		/// As in Unity, the level loads at the end of the current frame (FrameDriver.Step): every root
		/// object not kept by DontDestroyOnLoad is destroyed, SceneLoader builds the new scene, and
		/// live scripts get OnLevelWasLoaded(index), the index counting levels in first-load order.
		/// </summary>
		public static void LoadLevel(string name)
		{
			pendingLevel = name;
		}

		internal static void LoadPendingLevel()
		{
			if (pendingLevel == null)
				return;
			string name = pendingLevel;
			pendingLevel = null;
			foreach (GameObject root in Engine.roots.ToArray())
			{
				if (!root.dontDestroyOnLoad)
					Engine.DestroyNow(root);
			}
			loadedLevelName = name;
			if (!levelNames.Contains(name))
				levelNames.Add(name);
			if (SceneLoader != null)
			{
				try
				{
					SceneLoader(name);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			Engine.SendToActive("OnLevelWasLoaded", levelNames.IndexOf(name));
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Sends OnApplicationQuit to live scripts and saves PlayerPrefs, once.
		/// </summary>
		public static void Quit()
		{
			if (HasQuit)
				return;
			HasQuit = true;
			Engine.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		internal static void ResetState()
		{
			pendingLevel = null;
			levelNames.Clear();
			loadedLevelName = "";
			HasQuit = false;
		}
	}
}
