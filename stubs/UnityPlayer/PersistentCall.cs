// Stand-in for a listener the editor wires on a prefab's widget (a UnityEvent's persistent call): kept
// on the widget's object, its target re-pointed when the prefab is cloned, it adds the call when woken.
// A toggle switched on calls the method with its fixed argument; a text field's end edit with its text.
using UnityEngine;
using UnityEngine.UI;

namespace UnityPlayer
{
	internal class PersistentCall : MonoBehaviour
	{
		public MonoBehaviour target;
		public string method = string.Empty;
		public int argument;

		public static void Wire(GameObject widget, MonoBehaviour target, string method, int argument = 0)
		{
			PersistentCall call = widget.AddComponent<PersistentCall>();
			call.target = target;
			call.method = method;
			call.argument = argument;
		}

		void Awake()
		{
			Toggle toggle = GetComponent<Toggle>();
			if (toggle != null)
			{
				toggle.onValueChanged.AddListener(on => { if (on) Call(argument); });
			}
			InputField field = GetComponent<InputField>();
			if (field != null)
			{
				field.onEndEdit.AddListener(text => Call(text));
			}
		}

		void Call(object value)
		{
			target.GetType().GetMethod(method, new[] { value.GetType() }).Invoke(target, new[] { value });
		}
	}
}
