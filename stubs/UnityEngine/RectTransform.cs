// Stand-in for Unity's engine type UnityEngine.RectTransform: anchors, pivot, size and position of a UI
// element as data. anchoredPosition is the local x/y; offsets and rect follow Unity's formulas.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		RectTransform() { }

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		public Vector2 anchoredPosition
		{
			get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		/// <summary>
		/// The lower left corner relative to the anchors.
		/// </summary>
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		/// <summary>
		/// The upper right corner relative to the anchors.
		/// </summary>
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		/// <summary>
		/// Local rectangle around the pivot: sizeDelta plus the anchors' share of the parent's size.
		/// </summary>
		public Rect rect
		{
			get
			{
				RectTransform parentRect = parent as RectTransform;
				Vector2 parentSize = parentRect != null ? parentRect.rect.size : Vector2.zero;
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, parentSize);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
