// Stand-in for Unity's engine types UnityEngine.Component and UnityEngine.Behaviour: a component lives on
// one GameObject; Behaviour adds the enabled switch that the life-cycle messages follow.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner != null ? owner.transform : null; } }

		internal override string GetObjectName() { return owner != null ? owner.name : base.GetObjectName(); }
		internal override void SetObjectName(string value)
		{
			if (owner != null)
				owner.name = value;
			else
				base.SetObjectName(value);
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		/// <summary>
		/// Switching it sends OnEnable/OnDisable to a MonoBehaviour whose object is active.
		/// </summary>
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (owner != null)
					Engine.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && owner != null && owner.activeInHierarchy; } }
	}
}
