// Stand-in for Unity's engine types UnityEngine.Resources, TextAsset and AsyncOperation. Resources.Load
// reads the data files in the folder "Resources" beside the running program (the game's src/Resources
// is copied there); art types get blank placeholders; prefabs are the objects the player registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text, string name)
		{
			content = text ?? "";
			this.name = name;
		}

		internal TextAsset(byte[] bytes, string name)
		{
			content = new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
			this.name = name;
		}

		public string text { get { return content; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml" };
		static readonly string[] ArtExtensions = { ".png", ".jpg" };
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// <summary>
		/// Makes Load(path) answer asset (for the player: prefabs and other editor-made assets). A
		/// GameObject becomes a prefab: it leaves the scene (no messages, not found, not destroyed by
		/// LoadLevel) and is set active so its clones come out active — build it inactive, or as the
		/// child of an inactive object, so nothing on it wakes before. FrameDriver.Reset forgets it.
		/// </summary>
		public static void Register(string path, Object asset)
		{
			registered[path] = asset;
			GameObject go = asset as GameObject;
			if (go == null && asset is Component)
				go = ((Component)asset).gameObject;
			if (go != null)
				Engine.MakePrefab(go);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>
		/// A registered object; else a text file (path + .txt/.csv/.json/.bytes/.xml) as TextAsset;
		/// else, when a Sprite, texture, AudioClip, Font or Material is asked for, a blank one named after the
		/// file, unless its folder lists its art and that name is not there; else null.
		/// </summary>
		static Object Load(string path, Type type)
		{
			Object found;
			if (registered.TryGetValue(path, out found) && found != null && type.IsInstanceOfType(found))
				return found;
			// A component asked for on a registered prefab is the prefab's component, as in Unity.
			if (found is GameObject && typeof(Component).IsAssignableFrom(type) && ((GameObject)found).GetComponent(type) != null)
				return ((GameObject)found).GetComponent(type);
			string key = type.Name + ":" + path;
			if (loaded.TryGetValue(key, out found))
				return found;
			found = null;
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path);
				if (file != null)
					found = new TextAsset(File.ReadAllBytes(file), Path.GetFileName(path));
			}
			else if (!IsMissingArt(path))
			{
				found = Placeholder(type, Path.GetFileName(path));
			}
			if (found != null)
				loaded[key] = found;
			return found;
		}

		static Object Placeholder(Type type, string name)
		{
			if (type == typeof(Sprite))
			{
				Texture2D texture = new Texture2D(64, 64);
				texture.name = name;
				return new Sprite(texture, new Rect(0f, 0f, 64f, 64f)) { name = name };
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return new Texture2D(64, 64) { name = name };
			if (type == typeof(AudioClip))
				return new AudioClip { name = name };
			if (type == typeof(Font))
				return new Font(name);
			if (type == typeof(Material))
				return new Material(name);
			return null;
		}

		/// <summary>
		/// True when the path's folder holds art files (.png, .jpg) but none of that name: such a folder
		/// lists the art there is (its files are blank, as the stand-in draws nothing), so any other
		/// name is missing, as in Unity. A folder without art files answers every name.
		/// </summary>
		static bool IsMissingArt(string path)
		{
			string file = FindFile(path, ArtExtensions);
			if (file != null)
				return false;
			int slash = path.Replace('\\', '/').LastIndexOf('/');
			string folder = Folder;
			if (slash > 0)
			{
				foreach (string part in path.Substring(0, slash).Split('/'))
				{
					folder = folder == null ? null : FindEntry(folder, part, true);
				}
			}
			if (folder == null)
				return false;
			foreach (string extension in ArtExtensions)
			{
				if (Directory.EnumerateFiles(folder, "*" + extension).GetEnumerator().MoveNext())
					return true;
			}
			return false;
		}

		static string FindFile(string path)
		{
			return FindFile(path, TextExtensions);
		}

		static string FindFile(string path, string[] extensions)
		{
			string folder = Folder;
			string[] parts = path.Replace('\\', '/').Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				folder = FindEntry(folder, parts[i], true);
				if (folder == null)
					return null;
			}
			foreach (string extension in extensions)
			{
				string file = FindEntry(folder, parts[parts.Length - 1] + extension, false);
				if (file != null)
					return file;
			}
			return null;
		}

		/// <summary>
		/// The entry of the folder with the name, matched exactly or else ignoring case.
		/// </summary>
		static string FindEntry(string folder, string name, bool directory)
		{
			string exact = Path.Combine(folder, name);
			if (directory ? Directory.Exists(exact) : File.Exists(exact))
				return exact;
			if (!Directory.Exists(folder))
				return null;
			IEnumerable<string> entries = directory ? Directory.EnumerateDirectories(folder) : Directory.EnumerateFiles(folder);
			foreach (string entry in entries)
			{
				if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
					return entry;
			}
			return null;
		}

		public static Object GetBuiltinResource(Type type, string path)
		{
			return type == typeof(Font) ? new Font(path) : null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}

		internal static void ResetState()
		{
			registered.Clear();
			loaded.Clear();
		}
	}
}
