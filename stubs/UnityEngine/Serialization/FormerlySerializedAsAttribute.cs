// Stand-in for Unity's UnityEngine.Serialization.FormerlySerializedAsAttribute: marks a field's old serialized name.
using System;

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		readonly string oldNameValue;

		public FormerlySerializedAsAttribute(string oldName) { oldNameValue = oldName; }

		public string oldName { get { return oldNameValue; } }
	}
}
