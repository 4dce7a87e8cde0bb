// Stand-in for Unity's engine type UnityEngine.Transform: the parent/children tree (with sibling order)
// and local position, rotation and scale, composed plainly with the parents' for world values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		protected Transform() { }

		#region tree
		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
		/// a UnityException about the child being out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>
		/// worldPositionStays keeps the world position, rotation and scale; false keeps the local ones.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform)
				return;
			for (Transform t = parent; t != null; t = t.parentTransform)
			{
				if (t == this)
				{
					Debug.LogError("SetParent: a transform cannot be parented under itself or its children");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;

			if (parentTransform != null)
				parentTransform.children.Remove(this);
			else
				Engine.RemoveRoot(owner);
			parentTransform = parent;
			if (parent != null)
				parent.children.Add(this);
			else
				Engine.AddRoot(owner);

			if (worldPositionStays)
			{
				position = worldPosition;
				m_LocalRotation = parent == null ? worldRotation : Inverse(parent.rotation) * worldRotation;
				m_LocalScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			Engine.Refresh(owner);
		}

		/// <summary>
		/// A child by name, or a path "a/b" of names below this transform; inactive children count.
		/// </summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }

		public void SetAsFirstSibling() { MoveInSiblings(0); }

		public void SetAsLastSibling() { MoveInSiblings(int.MaxValue); }

		void MoveInSiblings(int index)
		{
			if (parentTransform == null)
			{
				Engine.MoveRoot(owner, index);
				return;
			}
			List<Transform> siblings = parentTransform.children;
			siblings.Remove(this);
			siblings.Insert(Math.Min(index, siblings.Count), this);
		}

		/// <summary>
		/// Enumerates a copy of the child list, so every child present at the start is visited even
		/// if children are reparented or moved during a foreach; Unity's enumerator reads the live
		/// children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		#endregion

		#region position
		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation; }
			set { m_LocalRotation = parentTransform == null ? value : Inverse(parentTransform.rotation) * value; }
		}

		/// <summary>
		/// lossyScale, TransformPoint and InverseTransformPoint are internal here, so game code
		/// cannot call them, while in Unity all three are public.
		/// </summary>
		internal Vector3 lossyScale
		{
			get { return parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale); }
		}

		internal Vector3 TransformPoint(Vector3 local)
		{
			return position + rotation * Vector3.Scale(lossyScale, local);
		}

		internal Vector3 InverseTransformPoint(Vector3 world)
		{
			return Divide(Inverse(rotation) * (world - position), lossyScale);
		}

		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
		#endregion

		/// <summary>
		/// Copies the local values and the place in the tree to the RectTransform that replaces this one.
		/// </summary>
		internal void MoveInto(Transform replacement)
		{
			replacement.m_LocalPosition = m_LocalPosition;
			replacement.m_LocalRotation = m_LocalRotation;
			replacement.m_LocalScale = m_LocalScale;
			replacement.parentTransform = parentTransform;
			if (parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
			foreach (Transform child in children)
			{
				child.parentTransform = replacement;
				replacement.children.Add(child);
			}
			children.Clear();
			parentTransform = null;
		}
	}
}
