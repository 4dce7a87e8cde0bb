// Stand-in for Unity's engine type UnityEngine.Object: name, instance id, "destroyed reads as null",
// Instantiate (see Cloner.cs), Destroy/DestroyImmediate, DontDestroyOnLoad and the FindObjectOfType family.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;

		[NonSerialized] int instanceId = nextInstanceId++;
		[NonSerialized] string objectName = "";
		[NonSerialized] internal bool destroyed;

		/// <summary>
		/// A component shares its GameObject's name, as in Unity.
		/// </summary>
		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName() { return objectName; }
		internal virtual void SetObjectName(string value) { objectName = value ?? ""; }

		public int GetInstanceID() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return instanceId; }

		#region null semantics
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		#endregion

		#region Instantiate
		/// <summary>
		/// Clones a GameObject (with its whole tree and components) or the GameObject of a component
		/// (returning the matching component of the clone), or any other object (a shallow copy).
		/// </summary>
		public static Object Instantiate(Object original)
		{
			CheckOriginal(original);
			return Cloner.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			CheckOriginal(original);
			return (T)Cloner.Clone(original);
		}

		static void CheckOriginal(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
		}

		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextInstanceId++;
			copy.destroyed = false;
			copy.objectName = objectName + "(Clone)";
			return copy;
		}
		#endregion

		#region Destroy
		/// <summary>
		/// Destroys the object at the end of the current frame (a GameObject with its children and
		/// components, a component alone, or an asset).
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				Engine.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				Engine.DestroyNow(obj);
		}

		/// <summary>
		/// Keeps the object's root GameObject alive across Application.LoadLevel.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				Engine.RootOf(go).dontDestroyOnLoad = true;
		}
		#endregion

		#region Find
		/// <summary>
		/// The first object of the type on an active GameObject of the scene (GameObjects themselves
		/// when the type is GameObject), in hierarchy order; null when there is none.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = Engine.FindObjects(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Engine.FindObjects(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
				result[i] = (T)found[i];
			return result;
		}
		#endregion
	}
}
