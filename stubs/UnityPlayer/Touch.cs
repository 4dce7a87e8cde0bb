// Stand-in for the device's touch screen, display and back key, the player's own lines (not console
// commands): `tap <target> [args]` does what a tap on that object does (the handler its editor-wired
// button, its pointer-click handler or its OnClick reaches), `look` prints what the screen shows, `back`
// presses the Android back key for one frame, `type <text>` types on the on-screen keyboard and presses done,
// `pause` and `resume` leave the app and come back to it (OnApplicationFocus false, true).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo.Manager;

namespace UnityPlayer
{
	internal static class Touch
	{
		public const string Usage = "tap <Component|object>[.Method] [args]: several objects carrying the component are told apart as Component@object";

		/// <summary>
		/// The answer to a player line, or null when the line is for the game's console.
		/// </summary>
		public static string Handle(string line, StandInPlayer player)
		{
			string[] words = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (words[0])
			{
				case "tap":
					return words.Length < 2 ? Usage : Tap(words[1], words.Skip(2).ToArray());
				case "look":
					return Look();
				case "back":
					Input.PressKey(KeyCode.Escape);
					return "back key pressed";
				case "type":
					return TypeOnKeyboard(line.Trim().Substring(4).Trim(), player);
				case "pause":
				case "resume":
					// Leaving the app (the home button) and coming back.
					FrameDriver.SetFocus(words[0] == "resume");
					return words[0] == "resume" ? "app resumed (focus gained)" : "app left (focus lost)";
				default:
					return null;
			}
		}

		#region tap

		static string Tap(string target, string[] args)
		{
			string method = null;
			int dot = target.IndexOf('.');
			if (dot > 0)
			{
				method = target.Substring(dot + 1);
				target = target.Substring(0, dot);
			}

			List<MonoBehaviour> found = Find(target);
			if (found.Count == 0)
			{
				return "Nothing on the screen is " + target;
			}
			if (found.Count > 1)
			{
				return "Several objects carry " + target + ", name one (or the n-th: " + target + "#n): " + string.Join(", ", found.Select(b => b.GetType().Name + "@" + b.gameObject.name));
			}

			MonoBehaviour behaviour = found[0];
			// While the game turns touches off (a flight, a purchase) a tap reaches nothing; the
			// flight's end is its animation's (AirTravel.FinishedAnimation), not a touch.
			if (!gtUIManager.AllowTouches && !(behaviour is AirTravel))
			{
				return "Touches are off: the tap reaches nothing";
			}
			try
			{
				return method == null ? Click(behaviour) : Call(behaviour, method, args);
			}
			catch (TargetInvocationException e)
			{
				return "The tap failed: " + e.InnerException;
			}
		}

		/// <summary>
		/// Active game scripts whose class (or a class it derives from) is named so, or the scripts of
		/// the active objects of that name; "Class@object" picks the one on that object.
		/// </summary>
		static List<MonoBehaviour> Find(string target)
		{
			// "Class#n" (or "Class@object#n") picks the n-th of several alike objects, in look's order.
			int index = 0;
			int hash = target.LastIndexOf('#');
			if (hash > 0 && int.TryParse(target.Substring(hash + 1), out index))
			{
				target = target.Substring(0, hash);
			}

			string objectName = null;
			int at = target.IndexOf('@');
			if (at > 0)
			{
				objectName = target.Substring(at + 1);
				target = target.Substring(0, at);
			}

			MonoBehaviour[] active = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
			List<MonoBehaviour> found = active.Where(b => IsNamed(b.GetType(), target) && (objectName == null || b.gameObject.name == objectName)).ToList();
			if (found.Count == 0 && objectName == null)
			{
				found = active.Where(b => b.gameObject.name == target && b.GetType().Assembly != typeof(GameObject).Assembly).ToList();
				if (found.Count == 0)
				{
					found = active.Where(b => b.gameObject.name == target).ToList();
				}
				found = found.Take(1).ToList();
			}
			if (index > 0)
			{
				found = found.Skip(index - 1).Take(1).ToList();
			}
			return found;
		}

		static bool IsNamed(Type type, string name)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				if (type.Name == name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A tap with no handler named: the pointer-click handler, else the button's onClick, else
		/// a public OnClick/OnClicked.
		/// </summary>
		static string Click(MonoBehaviour behaviour)
		{
			IPointerClickHandler clickable = behaviour as IPointerClickHandler;
			if (clickable != null)
			{
				clickable.OnPointerClick(new PointerEventData(EventSystem.current));
				return "tapped " + Describe(behaviour);
			}
			foreach (string name in new string[] { "OnClick", "OnClicked" })
			{
				MethodInfo handler = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
				if (handler != null)
				{
					handler.Invoke(behaviour, null);
					return "tapped " + Describe(behaviour) + "." + name;
				}
			}
			return Describe(behaviour) + " has no tap handler; name one: " + string.Join(", ", Handlers(behaviour.GetType()).Select(m => m.Name).Distinct());
		}

		static string Call(MonoBehaviour behaviour, string name, string[] args)
		{
			foreach (MethodInfo handler in Handlers(behaviour.GetType()).Where(m => m.Name == name))
			{
				ParameterInfo[] parameters = handler.GetParameters();
				if (args.Length > parameters.Length || args.Length < parameters.Count(p => !p.IsOptional))
				{
					continue;
				}
				object[] values = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
				}
				handler.Invoke(behaviour, values);
				return "tapped " + Describe(behaviour) + "." + name;
			}
			return Describe(behaviour) + " has no handler " + name + " taking " + args.Length + " argument(s)";
		}

		/// <summary>The public handlers a button could call: public methods of the game's classes.</summary>
		static IEnumerable<MethodInfo> Handlers(Type type)
		{
			return type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => !m.IsSpecialName && m.DeclaringType.Assembly != typeof(GameObject).Assembly && m.DeclaringType != typeof(object));
		}

		static object Convert(string value, Type type)
		{
			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject named = GameObject.Find(value);
				return named == null ? null : type == typeof(GameObject) ? named : (object)named.GetComponent(type);
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static string Describe(MonoBehaviour behaviour)
		{
			return behaviour.GetType().Name + "@" + behaviour.gameObject.name;
		}

		#endregion

		/// <summary>
		/// The text goes into the open keyboard, which the game reads while it is open; then done.
		/// </summary>
		static string TypeOnKeyboard(string text, StandInPlayer player)
		{
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.Shown;
			if (keyboard == null)
			{
				return "No keyboard is open (tap a text field first)";
			}
			keyboard.text = text;
			player.RunFrames(1);
			keyboard.active = false;
			return "typed " + text;
		}

		#region look

		/// <summary>
		/// The scene, the current UI screen, the open popups, then each active canvas with the texts
		/// it shows and its active game scripts (what a tap can reach).
		/// </summary>
		static string Look()
		{
			StringBuilder text = new StringBuilder();
			gtUIManager ui = gtUIManager.Instance;
			text.AppendLine("scene: " + Application.loadedLevelName + "; screen: " + (ui != null && ui.CurrentUIScreenName != null ? ui.CurrentUIScreenName : "none"));
			Popup[] popups = UnityEngine.Object.FindObjectsOfType<Popup>();
			text.AppendLine("popups: " + (popups.Length == 0 ? "none" : string.Join(", ", popups.Select(p => p.GetType().Name))));
			// The device's scheduled local notifications (none is ever shown).
			List<ANotification_Wrapper.Scheduled> notifications = ANotification_Wrapper.Instance.Pending;
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			text.AppendLine("notifications: " + (notifications.Count == 0 ? "none" : string.Join("; ", notifications.Select(n => n.Name + " in " + Math.Max(0, n.FireTime - now) + " s: " + n.Message))));

			foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
			{
				Transform parent = canvas.transform.parent;
				if (parent != null && parent.GetComponentInParent<Canvas>() != null)
				{
					continue;
				}
				text.AppendLine("[" + canvas.gameObject.name + "]");
				foreach (Text label in canvas.GetComponentsInChildren<Text>())
				{
					if (!string.IsNullOrEmpty(label.text))
					{
						text.AppendLine("  " + PathUnder(label.transform, canvas.transform) + ": " + label.text.Replace("\n", " / "));
					}
				}
				// An input field shows its text (a name set by the game, or what was typed).
				foreach (InputField field in canvas.GetComponentsInChildren<InputField>())
				{
					if (!string.IsNullOrEmpty(field.text))
					{
						text.AppendLine("  " + PathUnder(field.transform, canvas.transform) + ": " + field.text.Replace("\n", " / "));
					}
				}
				// A layered icon (LayeredSprite) shows the art of its material's layers.
				foreach (Image image in canvas.GetComponentsInChildren<Image>())
				{
					string[] layers = image.material == null ? new string[0] : Enumerable.Range(0, 5).Select(i => image.material.GetTexture("texArray" + i)).Where(t => t != null).Select(t => t.name).ToArray();
					if (layers.Length > 0)
					{
						text.AppendLine("  " + PathUnder(image.transform, canvas.transform) + ": icon " + string.Join(" + ", layers));
					}
				}
				IEnumerable<string> scripts = canvas.GetComponentsInChildren<MonoBehaviour>()
					.Where(b => b.GetType().Assembly != typeof(GameObject).Assembly && !(b is pellaNo.UI.gtCanvas))
					.Select(b => b.gameObject == canvas.gameObject ? b.GetType().Name : b.GetType().Name + "@" + b.gameObject.name);
				text.AppendLine("  taps: " + string.Join(", ", scripts));
			}
			return text.ToString();
		}

		static string PathUnder(Transform transform, Transform root)
		{
			string path = transform.name;
			for (Transform t = transform.parent; t != null && t != root; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}

		#endregion
	}
}
