// Stand-in for the scene and script life cycle of Unity's engine (internal): the scene's root objects,
// the live scripts, the life-cycle messages sent by reflection, activation changes and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<GameObject> prefabs = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();

		#region messages
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// <summary>
		/// The message method (public or not, in the class or any base up to MonoBehaviour) taking
		/// the given number of arguments; the most derived declaration wins.
		/// </summary>
		internal static MethodInfo FindMessage(Type type, string message, int argCount = 0)
		{
			Dictionary<string, MethodInfo> byName;
			if (!messageCache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				messageCache[type] = byName;
			}
			string key = message + "/" + argCount;
			MethodInfo method;
			if (byName.TryGetValue(key, out method))
				return method;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == message && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
					{
						method = m;
						break;
					}
				}
				if (method != null)
					break;
			}
			byName[key] = method;
			return method;
		}

		/// <summary>
		/// Sends a message; an exception is logged and does not stop the caller (as in Unity).
		/// Returns what the method returned (Start may return an IEnumerator).
		/// </summary>
		internal static object Send(MonoBehaviour target, string message, params object[] args)
		{
			MethodInfo method = FindMessage(target.GetType(), message, args.Length);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, args.Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}

		internal static bool HasMessage(MonoBehaviour target, string message)
		{
			return FindMessage(target.GetType(), message) != null;
		}

		internal static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				// As in Unity, messages reach only scripts that are active and enabled.
				if (!b.destroyed && b.awoken && b.isActiveAndEnabled && IsInScene(b.owner))
					Send(b, message, args);
			}
		}

		/// <summary>
		/// As SendToAll, to the scripts of active objects only (OnLevelWasLoaded, as Unity sends it).
		/// </summary>
		internal static void SendToActive(string message, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.destroyed && b.awoken && IsInScene(b.owner) && b.owner.activeInHierarchy)
					Send(b, message, args);
			}
		}
		#endregion

		#region scene
		internal static void AddRoot(GameObject go)
		{
			if (!go.listedAsRoot)
			{
				go.listedAsRoot = true;
				roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			if (go.listedAsRoot)
			{
				go.listedAsRoot = false;
				roots.Remove(go);
			}
		}

		internal static void MoveRoot(GameObject go, int index)
		{
			if (!go.listedAsRoot)
				return;
			roots.Remove(go);
			roots.Insert(Math.Min(index, roots.Count), go);
		}

		internal static GameObject RootOf(GameObject go)
		{
			Transform t = go.transform;
			while (t.parentTransform != null)
				t = t.parentTransform;
			return t.owner;
		}

		/// <summary>
		/// In the scene: under a root listed in the scene (not a prefab, not an object being cloned).
		/// </summary>
		internal static bool IsInScene(GameObject go)
		{
			return go != null && !go.destroyed && RootOf(go).listedAsRoot;
		}

		/// <summary>
		/// Scene objects in hierarchy order; activeOnly skips inactive ones and everything below them.
		/// </summary>
		internal static List<GameObject> SceneObjects(bool activeOnly)
		{
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject root in roots.ToArray())
				Collect(root, all, activeOnly);
			return all;
		}

		static void Collect(GameObject go, List<GameObject> all, bool activeOnly)
		{
			if (activeOnly && !go.active)
				return;
			all.Add(go);
			foreach (Transform child in go.transform.children)
				Collect(child.owner, all, activeOnly);
		}

		internal static List<GameObject> Subtree(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(go, all, false);
			return all;
		}

		internal static bool MatchesPath(GameObject go, string[] path, bool anchored)
		{
			Transform t = go.transform;
			for (int i = path.Length - 1; i >= 0; i--)
			{
				if (t == null || t.owner.name != path[i])
					return false;
				t = t.parentTransform;
			}
			return !anchored || t == null;
		}

		internal static List<Object> FindObjects(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in SceneObjects(true))
			{
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				else
				{
					foreach (Component c in go.components)
					{
						if (type.IsInstanceOfType(c))
							found.Add(c);
					}
				}
				if (firstOnly && found.Count > 0)
					break;
			}
			return found;
		}

		/// <summary>
		/// Takes a GameObject out of the scene as a prefab: it gets no messages and is not found,
		/// and it is set active so that its clones come out active.
		/// </summary>
		internal static void MakePrefab(GameObject go)
		{
			Transform t = go.transform;
			if (t.parentTransform != null)
			{
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
			RemoveRoot(go);
			go.active = true;
			if (!prefabs.Contains(go))
				prefabs.Add(go);
		}
		#endregion

		#region components and activation
		internal static void ComponentAdded(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if (b == null)
				return;
			behaviours.Add(b);
			RefreshComponent(b);
		}

		/// <summary>
		/// Brings one component's messages up to date with its object's state: Awake once the object
		/// is active in the scene, OnEnable/OnDisable as it becomes live or not.
		/// </summary>
		internal static void RefreshComponent(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if (b == null || b.destroyed || b.owner == null)
				return;
			GameObject go = b.owner;
			if (!IsInScene(go))
				return;
			bool activeInHierarchy = go.activeInHierarchy;
			if (activeInHierarchy && !b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.destroyed)
				return;
			bool live = b.enabled && go.activeInHierarchy;
			if (live && !b.enabledSent)
			{
				b.enabledSent = true;
				Send(b, "OnEnable");
			}
			else if (!live && b.enabledSent)
			{
				b.enabledSent = false;
				Send(b, "OnDisable");
			}
			if (!go.activeInHierarchy)
				CoroutineRunner.StopAll(b);
		}

		/// <summary>
		/// After an activation or parent change: every component of the subtree, in hierarchy order.
		/// </summary>
		internal static void Refresh(GameObject go)
		{
			if (!IsInScene(go))
				return;
			foreach (GameObject member in Subtree(go))
			{
				foreach (Component c in member.components.ToArray())
					RefreshComponent(c);
			}
		}

		internal static void ReplaceTransform(GameObject go)
		{
			Transform old = go.ownTransform;
			RectTransform replacement = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
			replacement.owner = go;
			old.MoveInto(replacement);
			go.ownTransform = replacement;
			go.components[go.components.IndexOf(old)] = replacement;
			old.destroyed = true;
		}
		#endregion

		#region destroy
		internal static void QueueDestroy(Object obj)
		{
			if (!obj.destroyed && !destroyQueue.Contains(obj))
				destroyQueue.Add(obj);
		}

		internal static void FlushDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component component = obj as Component;
			if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				DisableAndDestroyMessages(component);
				if (component.owner != null)
					component.owner.components.Remove(component);
				MarkDestroyed(component);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> members = Subtree(go);
			foreach (GameObject member in members)
			{
				foreach (Component c in member.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.enabledSent && !b.destroyed)
					{
						b.enabledSent = false;
						Send(b, "OnDisable");
					}
				}
			}
			foreach (GameObject member in members)
			{
				foreach (Component c in member.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.awoken && !b.destroyed)
						Send(b, "OnDestroy");
				}
			}
			Transform t = go.transform;
			if (t.parentTransform != null)
				t.parentTransform.children.Remove(t);
			t.parentTransform = null;
			RemoveRoot(go);
			prefabs.Remove(go);
			foreach (GameObject member in members)
			{
				foreach (Component c in member.components)
					MarkDestroyed(c);
				member.destroyed = true;
			}
		}

		static void DisableAndDestroyMessages(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if (b == null)
				return;
			if (b.enabledSent)
			{
				b.enabledSent = false;
				Send(b, "OnDisable");
			}
			if (b.awoken)
				Send(b, "OnDestroy");
		}

		static void MarkDestroyed(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if (b != null)
			{
				CoroutineRunner.StopAll(b);
				behaviours.Remove(b);
			}
			component.destroyed = true;
		}
		#endregion

		/// <summary>
		/// Destroys every object (scene, kept across loads, prefabs) and forgets pending work.
		/// </summary>
		internal static void Clear()
		{
			destroyQueue.Clear();
			foreach (GameObject root in roots.ToArray())
				DestroyNow(root);
			foreach (GameObject prefab in prefabs.ToArray())
				DestroyNow(prefab);
			roots.Clear();
			prefabs.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			CoroutineRunner.Clear();
		}
	}
}
