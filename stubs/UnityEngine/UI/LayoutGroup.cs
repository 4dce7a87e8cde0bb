// Stand-in for Unity's UnityEngine.UI.LayoutGroup: the base of the layout groups. It gathers the active
// RectTransform children, keeps the totals a subclass works out per axis, and places a child inside
// the group. Nothing runs the layout passes on its own: whoever wants a layout calls
// CalculateLayoutInputHorizontal/Vertical and then SetLayoutHorizontal/Vertical, as Unity's rebuilder does.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement
	{
		RectOffset paddingValue = new RectOffset();
		readonly List<RectTransform> children = new List<RectTransform>();
		Vector2 totalMinSize;
		Vector2 totalPreferredSize;
		Vector2 totalFlexibleSize;

		public RectOffset padding
		{
			get { return paddingValue; }
			set { paddingValue = value; }
		}

		protected RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		/// <summary>
		/// The children that take part in the layout, gathered by CalculateLayoutInputHorizontal.
		/// </summary>
		protected List<RectTransform> rectChildren { get { return children; } }

		/// <summary>
		/// First pass of a layout: gathers the active RectTransform children in sibling order.
		/// Subclasses then work out this axis's totals.
		/// </summary>
		public virtual void CalculateLayoutInputHorizontal()
		{
			children.Clear();
			Transform own = transform;
			for (int i = 0; i < own.childCount; i++)
			{
				RectTransform child = own.GetChild(i) as RectTransform;
				if (child != null && child.gameObject.activeInHierarchy)
					children.Add(child);
			}
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		#region ILayoutElement

		public virtual float minWidth { get { return GetTotalMinSize(0); } }
		public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
		public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
		public virtual float minHeight { get { return GetTotalMinSize(1); } }
		public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
		public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }
		public virtual int layoutPriority { get { return 0; } }

		#endregion

		protected float GetTotalMinSize(int axis) { return axis == 0 ? totalMinSize.x : totalMinSize.y; }
		protected float GetTotalPreferredSize(int axis) { return axis == 0 ? totalPreferredSize.x : totalPreferredSize.y; }
		protected float GetTotalFlexibleSize(int axis) { return axis == 0 ? totalFlexibleSize.x : totalFlexibleSize.y; }

		/// <summary>
		/// Where the first child starts on an axis. Children line up at the upper left, Unity's
		/// default alignment and the only one the stand-in holds, so that is right after the
		/// leading padding whatever room they need.
		/// </summary>
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			return axis == 0 ? padding.left : padding.top;
		}

		/// <summary>
		/// Stores the totals worked out for one axis; they become this group's own layout sizes.
		/// </summary>
		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			if (axis == 0)
			{
				totalMinSize.x = totalMin;
				totalPreferredSize.x = totalPreferred;
				totalFlexibleSize.x = totalFlexible;
			}
			else
			{
				totalMinSize.y = totalMin;
				totalPreferredSize.y = totalPreferred;
				totalFlexibleSize.y = totalFlexible;
			}
		}

		/// <summary>
		/// Places a child pos units in from the group's left edge (axis 0) or top edge (axis 1)
		/// and gives it size on that axis: the child is anchored to that edge, as Unity's
		/// RectTransform.SetInsetAndSizeFromParentEdge does.
		/// </summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null)
				return;

			Vector2 anchorMin = rect.anchorMin;
			Vector2 anchorMax = rect.anchorMax;
			Vector2 sizeDelta = rect.sizeDelta;
			Vector2 anchoredPosition = rect.anchoredPosition;
			if (axis == 0)
			{
				anchorMin.x = 0f;
				anchorMax.x = 0f;
				sizeDelta.x = size;
				anchoredPosition.x = pos + size * rect.pivot.x;
			}
			else
			{
				anchorMin.y = 1f;
				anchorMax.y = 1f;
				sizeDelta.y = size;
				anchoredPosition.y = -pos - size * (1f - rect.pivot.y);
			}
			rect.anchorMin = anchorMin;
			rect.anchorMax = anchorMax;
			rect.sizeDelta = sizeDelta;
			rect.anchoredPosition = anchoredPosition;
		}
	}
}
