// Stand-in for Unity's UnityEngine.UI.HorizontalOrVerticalLayoutGroup and VerticalLayoutGroup: lays the
// children out in a row or column with spacing between them, growing the children that can flex.
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }

		/// <summary>
		/// Whether every child counts as flexible (at least 1) across the width or height, so that
		/// spare room is shared among all of them; on by default, as in Unity.
		/// </summary>
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;

		/// <summary>
		/// Works out the group's min, preferred and flexible size on an axis. Along the row or
		/// column the children's sizes and the spacing add up; across it the largest child sets
		/// the size. Padding counts in both.
		/// </summary>
		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
			float totalMin = combinedPadding;
			float totalPreferred = combinedPadding;
			float totalFlexible = 0f;

			bool alongOtherAxis = isVertical ^ (axis == 1);
			for (int i = 0; i < rectChildren.Count; i++)
			{
				float min, preferred, flexible;
				GetChildSizes(rectChildren[i], axis, out min, out preferred, out flexible);

				if (alongOtherAxis)
				{
					totalMin = Mathf.Max(min + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min + spacing;
					totalPreferred += preferred + spacing;
					totalFlexible += flexible;
				}
			}

			// Spacing goes between children only, so the one added after the last is taken off.
			if (!alongOtherAxis && rectChildren.Count > 0)
			{
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
			SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
		}

		/// <summary>
		/// Places and sizes the children on an axis within the group's current size. Across the
		/// row each child fills the inner size, between its min and (unless it flexes) its
		/// preferred size. Along it each child gets its min size, grown towards its preferred
		/// size as far as the room allows, plus its share of any room left after that.
		/// </summary>
		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			float min, preferred, flexible;

			bool alongOtherAxis = isVertical ^ (axis == 1);
			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					GetChildSizes(child, axis, out min, out preferred, out flexible);

					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
					SetChildAlongAxis(child, axis, GetStartOffset(axis, requiredSpace), requiredSpace);
				}
				return;
			}

			float totalMin = GetTotalMinSize(axis);
			float totalPreferred = GetTotalPreferredSize(axis);
			float totalFlexible = GetTotalFlexibleSize(axis);

			float pos = axis == 0 ? padding.left : padding.top;
			if (totalFlexible == 0f && totalPreferred < size)
				pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));

			float minMaxLerp = 0f;
			if (totalMin != totalPreferred)
				minMaxLerp = Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));

			float itemFlexibleMultiplier = 0f;
			if (size > totalPreferred && totalFlexible > 0f)
				itemFlexibleMultiplier = (size - totalPreferred) / totalFlexible;

			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				GetChildSizes(child, axis, out min, out preferred, out flexible);

				float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
				SetChildAlongAxis(child, axis, pos, childSize);
				pos += childSize + spacing;
			}
		}

		void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
		{
			min = LayoutUtility.GetMinSize(child, axis);
			preferred = LayoutUtility.GetPreferredSize(child, axis);
			flexible = LayoutUtility.GetFlexibleSize(child, axis);

			if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
				flexible = Mathf.Max(flexible, 1f);
		}
	}

	/// <summary>
	/// Lays its children out in a column, top to bottom.
	/// </summary>
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}
}
