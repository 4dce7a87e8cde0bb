// Stand-in for Unity's Instantiate (internal): clones a GameObject tree with its components, copying the
// fields Unity would serialize (public or [SerializeField], not [NonSerialized], in every base class;
// for the engine's own types, every field) and re-pointing references to objects inside the cloned tree
// to their clones, also inside arrays and Lists. Other objects are shared, as Unity shares assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which serializes no nested container types, the copy rules here accept Lists
	/// of Lists and arrays of arrays, so a clone gets its own copies of them.
	/// </summary>
	internal static class Cloner
	{
		const int MaxDepth = 7;
		static readonly object Skip = new object();
		static readonly Assembly EngineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Clone(Object original)
		{
			GameObject root = original as GameObject;
			if (root == null && original is Component)
				root = ((Component)original).gameObject;
			if (root == null)
				return original.CloneAsset();

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(root, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map, 0);
			}
			clone.name = root.name + "(Clone)";
			Engine.AddRoot(clone);
			Engine.Refresh(clone);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false, source.transform.GetType());
			copy.active = source.active;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			if (parent != null)
			{
				copy.transform.parentTransform = parent;
				parent.children.Add(copy.transform);
			}
			foreach (Component component in source.components)
			{
				if (component is Transform)
					continue;
				Component c = (Component)Activator.CreateInstance(component.GetType(), true);
				c.owner = copy;
				copy.components.Add(c);
				map[component] = c;
				if (c is MonoBehaviour)
					Engine.behaviours.Add((MonoBehaviour)c);
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.owner, copy.transform, map);
			return copy;
		}

		#region fields
		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields;
			if (fieldCache.TryGetValue(type, out fields))
				return fields;
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == EngineAssembly)
						fields.Add(f);
				}
			}
			fieldCache[type] = fields;
			return fields;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
			{
				if (!IsSerializable(f.FieldType))
					continue;
				object value = CopyValue(f.GetValue(source), map, depth);
				if (value != Skip)
					f.SetValue(target, value);
			}
		}

		/// <summary>
		/// Types whose values Unity serializes: primitives, strings, enums, structs, Unity objects,
		/// [Serializable] classes, and arrays or Lists of those.
		/// </summary>
		static bool IsSerializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				return true;
			if (type.IsArray)
				return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(type.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type == typeof(object))
				return false;
			if (type.IsValueType)
				return !type.IsGenericType;
			return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericTypeDefinition;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null field of a [Serializable] class type stays null in the clone, whereas Unity's
			// serializer, which has no null for such types, fills it with a new instance.
			if (value == null)
				return null;
			Object unityObject = value as Object;
			if (unityObject != null)
			{
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || type.IsValueType || value is string)
				return value;
			if (depth >= MaxDepth)
				return Skip;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element = CopyValue(array.GetValue(i), map, depth + 1);
					copy.SetValue(element == Skip ? null : element, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					object element = CopyValue(item, map, depth + 1);
					copy.Add(element == Skip ? null : element);
				}
				return copy;
			}
			if (!IsSerializable(type))
				return Skip;
			object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}
		#endregion
	}
}
