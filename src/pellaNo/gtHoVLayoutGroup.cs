/*
 * Lays out UI children in a horizontal or vertical run, counting each child's local scale on the
 * axis being laid out. CalcAlongAxisScaled sums or takes the maximum of the children's scaled min,
 * preferred and flexible sizes. It hands those totals to the base layout group.
 * SetChildrenAlongAxisScaled later reads the totals back to split the rect's space, so the
 * calculate pass for an axis must run before its set pass. Both methods read rectChildren, which
 * the base layout group fills.
 */
using UnityEngine;

namespace pellaNo
{
    namespace UI
    {
        public abstract class gtHoVLayoutGroup : UnityEngine.UI.HorizontalOrVerticalLayoutGroup
        {
            [SerializeField]
            protected bool useScaleCalculation = true;
            public bool UseScaleCalculation { get { return useScaleCalculation; } }

            /// <summary>
            /// Computes min, preferred and flexible sizes for one axis with each child's size
            /// multiplied by its scale on that axis, so a child at scale 0.5 with preferred width
            /// 100 adds 50 plus spacing.
            /// </summary>
            protected void CalcAlongAxisScaled(int axis, bool isVertical)
            {
                float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
                float totalMin = combinedPadding;
                float totalPreferred = combinedPadding;
                float totalFlexible = 0;

                // True on the cross axis, for example axis 1 in a horizontal group, where the
                // largest child sets the size instead of the sum.
                bool alongOtherAxis = (isVertical ^ (axis == 1));
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    float xScale = axis == 0 ? child.localScale.x : child.localScale.y;
                    float min = UnityEngine.UI.LayoutUtility.GetMinSize(child, axis);
                    float preferred = UnityEngine.UI.LayoutUtility.GetPreferredSize(child, axis);
                    float flexible = UnityEngine.UI.LayoutUtility.GetFlexibleSize(child, axis);

                    if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                    {
                        // Force-expand gives every child at least one unit of flexible size.
                        flexible = Mathf.Max(flexible, 1f);
                    }

                    if (alongOtherAxis)
                    {
                        // On the cross axis each child's scaled size plus padding is a candidate,
                        // and only the largest counts.
                        totalMin = Mathf.Max(min * xScale + combinedPadding, totalMin);
                        totalPreferred = Mathf.Max(preferred * xScale + combinedPadding, totalPreferred);
                        totalFlexible = Mathf.Max(flexible, totalFlexible);
                    }
                    else
                    {
                        // The child is scaled; the spacing that follows it is not.
                        totalMin += min * xScale + spacing;
                        totalPreferred += preferred * xScale + spacing;
                        // Flexible weight is scaled too, so a child at scale 0.5 with flexible 1
                        // adds 0.5.
                        totalFlexible += flexible * xScale;
                    }
                }

                // Removes the spacing added after the last child. Two children with preferred 100
                // at scale 0.5 and spacing 10 give 50+10+50+10 = 120, which drops to 110.
                if (!alongOtherAxis && rectChildren.Count > 0)
                {
                    totalMin -= spacing;
                    totalPreferred -= spacing;
                }
                // Keeps preferred from falling below min, because the set pass interpolates
                // between those totals.
                totalPreferred = Mathf.Max(totalMin, totalPreferred);

                // Stores the totals so that GetTotalMinSize, GetTotalPreferredSize and
                // GetTotalFlexibleSize return them during the set pass.
                base.SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
            }

            protected void SetChildrenAlongAxisScaled(int axis, bool isVertical)
            {
                float calculatedSize;

                if (axis == 0)
                {
                    calculatedSize = rectTransform.rect.size.x;
                }
                else
                {
                    calculatedSize = rectTransform.rect.size.y;
                }

                bool alongOtherAxis = (isVertical ^ (axis == 1));
                if (alongOtherAxis)
                {
                    float innerSize = calculatedSize - (axis == 0 ? padding.horizontal : padding.vertical);
                    for (int i = 0; i < rectChildren.Count; i++)
                    {
                        RectTransform child = rectChildren[i];
                        float xScale = axis == 0 ? child.localScale.x : child.localScale.y;
                        float min = UnityEngine.UI.LayoutUtility.GetMinSize(child, axis);
                        float preferred = UnityEngine.UI.LayoutUtility.GetPreferredSize(child, axis);
                        float flexible = UnityEngine.UI.LayoutUtility.GetFlexibleSize(child, axis);

                        if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                        {
                            flexible = Mathf.Max(flexible, 1f);
                        }
                        
                        // Fits the inner size between the child's min and either its preferred
                        // size (when it has no flexibility) or the whole rect, then divides by
                        // scale. Inner 80, min 0, preferred 100, flexible 0 and scale 0.5 give 160
                        // units, which draw 80 wide.
                        float size = Mathf.Clamp(innerSize, min, flexible <= 0f ? preferred : calculatedSize) / xScale;

                        float offset = base.GetStartOffset(axis, size);
                        
                        base.SetChildAlongAxis(child, axis, offset, size);
                    }
                    return;
                }

                float pos = (axis == 0 ? padding.left : padding.top);
                // With nothing flexible and room to spare, the run is shifted by the child
                // alignment instead of starting at the padding edge.
                if (base.GetTotalFlexibleSize(axis) == 0 && base.GetTotalPreferredSize(axis) < calculatedSize)
                {
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                }

                float t = 0;
                if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                {
                    // t blends each child from min toward preferred: a min total of 100, a
                    // preferred total of 200 and a rect of 150 give t = 0.5. The guard avoids
                    // dividing by zero when the two totals are equal.
                    t = Mathf.Clamp01((calculatedSize - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
                }

                float totalFlexibleSize = GetTotalFlexibleSize(axis);

                float t2 = 0;
                if (calculatedSize > GetTotalPreferredSize(axis) && totalFlexibleSize > 0)
                {
                    // Space beyond the preferred total is shared by flexible weight: a rect of
                    // 300, a preferred total of 200 and a flexible total of 2 give 50 extra per
                    // unit.
                    t2 = (calculatedSize - GetTotalPreferredSize(axis)) / totalFlexibleSize;
                }

                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    float xScale = axis == 0 ? child.localScale.x : child.localScale.y;
                    float pivotScale = axis == 0 ? child.pivot.x : child.pivot.y;
                    float min = UnityEngine.UI.LayoutUtility.GetMinSize(child, axis);
                    float preferred = UnityEngine.UI.LayoutUtility.GetPreferredSize(child, axis);
                    float flexible = UnityEngine.UI.LayoutUtility.GetFlexibleSize(child, axis);

                    if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                    {
                        flexible = Mathf.Max(flexible, 1f);
                    }

                    float size2 = Mathf.Lerp(min, preferred, t);
                    size2 += flexible * t2;

                    base.SetChildAlongAxis(child, axis, pos, size2);

                    if(axis == 0)
                    {
                        float originalWidth = axis == 0 ? child.rect.width : child.rect.height;
                        // Scaling about the pivot moves the left edge inward by width * pivot.x *
                        // (1 - scale). With width 100, pivot 0.5 and scale 0.5 the edge moves 25,
                        // so the child is shifted 25 left to put that edge back at pos.
                        float amtToMove = originalWidth * pivotScale * (1f - xScale);
                        child.anchoredPosition = new Vector2(child.anchoredPosition.x - amtToMove, child.anchoredPosition.y);
                    }
                    else
                    {
                        // Applies the same correction to the top edge, measured with (1 -
                        // pivot.y), by moving the child up.
                        float originalHeight = child.rect.height * (1f - pivotScale) * (1f - xScale);
                        child.anchoredPosition = new Vector2(child.anchoredPosition.x, child.anchoredPosition.y + originalHeight);
                    }

                    // The next child starts after this child's drawn, scaled size plus the
                    // unscaled spacing.
                    pos += size2 * xScale + spacing;
                }
            }
        }
    }
}
