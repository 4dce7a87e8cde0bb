// Stand-in for what the engine's player does when it loads an object saved by the editor: serialized
// fields the editor would have filled are given blank values (see FillSerializedFields), and the player
// sets the inspector values it knows by field name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using pellaNo.Objects;

namespace UnityPlayer
{
	internal static class SceneObjects
	{
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 4;
		/// <summary>Blank objects carrying a script get their own fields filled to this depth.</summary>
		const int MaxScriptDepth = 2;

		/// <summary>
		/// Gives the serialized fields (public or [SerializeField]) of a script the values a saved
		/// object has when the editor left them blank: an empty string, an empty array or List, a new
		/// [Serializable] class object; for a reference to a GameObject or an engine component (a
		/// Transform, a UI widget, an Animator...) a blank child object carrying it; for a reference
		/// to one of the game's scripts a blank prefab (BlankPrefab). References to the components
		/// the game manager creates (gtComponent) stay empty: the game finds those itself.
		/// </summary>
		public static void FillSerializedFields(MonoBehaviour script)
		{
			Fill(script, script.gameObject, 0, false);
		}

		/// <summary>
		/// As FillSerializedFields, for a UI object built as one tree (a HUD, screen or popup): a
		/// reference to one of the game's scripts is a blank child carrying it (a button of the bar,
		/// a list of the screen), unless its field names a prefab ("...Prefab").
		/// </summary>
		public static void FillUIFields(MonoBehaviour script)
		{
			uiRoot = script;
			Fill(script, script.gameObject, 0, true);
			uiRoot = null;
		}

		/// <summary>The class the editor put on a part, where it is a subclass of the field's type
		/// (the owner's type and the field's name give it; null: the field's type).</summary>
		public static Func<Type, string, Type> ChildClass;

		/// <summary>The length of an array the editor filled (the owner's type and the field's name give
		/// it; 0: an empty array).</summary>
		public static Func<Type, string, int> ArrayLength;

		/// <summary>The script a UI tree is filled for: its parts' references to it point back at it.</summary>
		static MonoBehaviour uiRoot;

		static void Fill(object target, GameObject owner, int depth, bool scriptsAsChildren)
		{
			for (Type type = target.GetType(); type != null && type != typeof(object) && type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					if (!IsSerialized(field) || field.GetValue(target) != null)
					{
						continue;
					}
					Type fieldType = ChildClass != null ? ChildClass(target.GetType(), field.Name) ?? field.FieldType : field.FieldType;
					object value = BlankValue(fieldType, field.Name, owner, depth, scriptsAsChildren);
					int length = ArrayLength != null && fieldType.IsArray ? ArrayLength(target.GetType(), field.Name) : 0;
					if (length > 0)
					{
						// An array the editor filled: its elements, each one's parts under a child of its own.
						Array array = Array.CreateInstance(fieldType.GetElementType(), length);
						for (int i = 0; i < length; i++)
						{
							array.SetValue(BlankValue(fieldType.GetElementType(), field.Name, BlankChild(owner, field.Name + (i + 1)).gameObject, depth, scriptsAsChildren), i);
						}
						value = array;
					}
					if (value is Component && field.FieldType == typeof(GameObject))
					{
						// A GameObject field the PartClasses table gives a class: the object carrying it.
						value = ((Component)value).gameObject;
					}
					if (value != null)
					{
						field.SetValue(target, value);
					}
				}
			}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
		}

		static object BlankValue(Type type, string name, GameObject owner, int depth, bool scriptsAsChildren)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (type == typeof(GameObject))
			{
				return BlankChild(owner, name).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
					|| typeof(gtComponent).IsAssignableFrom(type) || (!IsEngineObject(type) && depth >= MaxScriptDepth))
				{
					return null;
				}
				if (IsEngineObject(type))
				{
					return BlankChild(owner, name).gameObject.AddComponent(type);
				}
				if (type == typeof(pellaNo.UI.gtCanvas))
				{
					// The canvas an object shows itself on (the notification tray's, a chat
					// window's) is its own child; it gives way to the screens and popups queued in
					// its layer.
					GameObject canvasObject = BlankChild(owner, name).gameObject;
					canvasObject.AddComponent<Canvas>();
					pellaNo.UI.gtCanvas canvas = canvasObject.AddComponent<pellaNo.UI.gtCanvas>();
					canvas.priority = pellaNo.Manager.gtUIManager.Priority.ConcedePriority;
					return canvas;
				}
				if (scriptsAsChildren && uiRoot != null && type.IsInstanceOfType(uiRoot))
				{
					return uiRoot;
				}
				if (scriptsAsChildren && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) < 0)
				{
					Component child = BlankChild(owner, name).gameObject.AddComponent(type);
					Fill(child, child.gameObject, depth + 1, true);
					return child;
				}
				return BlankPrefab(type, owner.name + "/" + name, depth);
			}
			if (typeof(UnityEngine.Object).IsAssignableFrom(type) || depth >= MaxDepth)
			{
				return null;
			}
			if (!type.IsValueType && !type.IsAbstract && !type.IsInterface && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
			{
				object value = type.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true)
					: RuntimeHelpers.GetUninitializedObject(type);
				Fill(value, owner, depth + 1, scriptsAsChildren);
				return value;
			}
			return null;
		}

		/// <summary>
		/// True for the engine's own components other than plain scripts: the first class of the
		/// engine that the type is built on is not MonoBehaviour.
		/// </summary>
		static bool IsEngineObject(Type type)
		{
			Type engineType = type;
			while (engineType.Assembly != typeof(GameObject).Assembly)
			{
				engineType = engineType.BaseType;
			}
			return engineType != typeof(MonoBehaviour) && engineType != typeof(Behaviour) && engineType != typeof(Component);
		}

		/// <summary>
		/// A reference to one of the game's scripts is, in the editor, mostly a prefab (a popup, a
		/// list item...): a blank prefab carrying the script, outside the scene until the game
		/// instantiates it; its own fields are filled the same way.
		/// </summary>
		static Component BlankPrefab(Type type, string path, int depth)
		{
			GameObject prefab = new GameObject(type.Name);
			prefab.SetActive(false);
			Component component = prefab.AddComponent(type);
			Fill(component, prefab, depth + 1, false);

			Resources.Register("Blank/" + path + "/" + prefab.GetInstanceID(), prefab);
			return component;
		}

		static Transform BlankChild(GameObject owner, string name)
		{
			// A child of a UI object is a UI object: it has a RectTransform.
			GameObject child = owner.GetComponent<RectTransform>() != null ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			return child.transform;
		}

		#region Inspector values

		public static void SetField(object target, string name, object value)
		{
			FindField(target, name).SetValue(target, value);
		}

		public static Type FieldType(object target, string name)
		{
			return FindField(target, name).FieldType;
		}

		public static object GetField(object target, string name)
		{
			return FindField(target, name).GetValue(target);
		}

		static FieldInfo FindField(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, InstanceFields);
				if (field != null)
				{
					return field;
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		#endregion
	}
}
