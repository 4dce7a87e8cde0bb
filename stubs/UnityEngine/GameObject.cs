// Stand-in for Unity's engine type UnityEngine.GameObject: a name, tag and active flag, a Transform in a
// tree, and a list of components; AddComponent wakes the component when the object is active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal Transform ownTransform;
		[NonSerialized] internal bool active = true;
		[NonSerialized] internal bool listedAsRoot;      // in Engine.roots: a root of the scene
		[NonSerialized] internal bool dontDestroyOnLoad;

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		/// <summary>
		/// inScene false: a GameObject being built by Instantiate, placed in the scene afterwards.
		/// </summary>
		internal GameObject(string name, bool inScene, Type transformType = null)
		{
			this.name = name;
			ownTransform = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
			ownTransform.owner = this;
			components.Add(ownTransform);
			if (inScene)
				Engine.AddRoot(this);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = ownTransform; t != null; t = t.parentTransform)
				{
					if (!t.owner.active)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Activating wakes components not yet woken (Awake, then OnEnable); deactivating sends
		/// OnDisable and stops the coroutines of the whole subtree.
		/// </summary>
		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			Engine.Refresh(this);
		}

		#region components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>The component types whose required components are being added.</summary>
		static readonly System.Collections.Generic.HashSet<Type> requiring = new System.Collections.Generic.HashSet<Type>();

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(ownTransform is RectTransform))
					Engine.ReplaceTransform(this);
				return ownTransform;
			}
			// Components that require each other (a cycle) are each added once.
			requiring.Add(componentType);
			try
			{
				foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				{
					Type needed = req.m_Type0;
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null && !requiring.Contains(needed))
						AddComponent(needed);
				}
			}
			finally
			{
				requiring.Remove(componentType);
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.owner = this;
			components.Add(component);
			Engine.ComponentAdded(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T)
					found.Add((T)(object)c);
			}
			return found.ToArray();
		}

		/// <summary>
		/// Depth first from this object, only over active objects (as Unity's default).
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			List<T> found = new List<T>();
			CollectInChildren(this, found, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			if (activeInHierarchy)
				CollectInChildren(this, found, false);
			return found.ToArray();
		}

		static bool CollectInChildren<T>(GameObject go, List<T> found, bool firstOnly)
		{
			foreach (Component c in go.components)
			{
				if (c is T)
				{
					found.Add((T)(object)c);
					if (firstOnly)
						return true;
				}
			}
			foreach (Transform child in go.ownTransform.children)
			{
				if (child.owner.active && CollectInChildren(child.owner, found, firstOnly))
					return true;
			}
			return false;
		}

		/// <summary>
		/// This object, then up the parents; only while active in the hierarchy.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			for (Transform t = ownTransform; t != null; t = t.parentTransform)
			{
				T found = t.owner.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}
		#endregion

		/// <summary>
		/// Calls the method of that name taking one argument (public or not) on each script of the
		/// object that has one; how a native plugin's answer reaches the game.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component component in components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && !behaviour.destroyed)
					Engine.Send(behaviour, methodName, value);
			}
		}

		#region find
		/// <summary>
		/// An active object of the scene by name, or by path "a/b" (a leading '/' anchors at a root).
		/// </summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool anchored = name.StartsWith("/");
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects(true))
			{
				if (Engine.MatchesPath(go, path, anchored))
					return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects(true))
			{
				if (go.tag == tag)
					found.Add(go);
			}
			return found.ToArray();
		}
		#endregion
	}
}
