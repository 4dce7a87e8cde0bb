// Stand-in for Unity's UnityEngine.UI.LayoutUtility: reads an element's min, preferred and flexible size
// from its ILayoutElement components.
using System;

namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		/// <summary>
		/// The element's minimum size on an axis (0 horizontal, 1 vertical); 0 when nothing sets it.
		/// </summary>
		public static float GetMinSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth) : GetLayoutProperty(rect, e => e.minHeight);
		}

		/// <summary>
		/// The element's preferred size on an axis, never below its minimum size.
		/// </summary>
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			if (axis == 0)
				return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth), GetLayoutProperty(rect, e => e.preferredWidth));
			return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight), GetLayoutProperty(rect, e => e.preferredHeight));
		}

		/// <summary>
		/// The element's share of spare room on an axis; 0 when nothing sets it.
		/// </summary>
		public static float GetFlexibleSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth) : GetLayoutProperty(rect, e => e.flexibleHeight);
		}

		/// <summary>
		/// As in Unity: among the enabled ILayoutElement components that set the value (not
		/// negative), those of the highest priority count, and the largest of their values wins;
		/// with none, 0.
		/// </summary>
		static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
		{
			if (rect == null)
				return 0f;

			float result = 0f;
			int bestPriority = int.MinValue;
			foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
			{
				Behaviour behaviour = element as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;

				int priority = element.layoutPriority;
				if (priority < bestPriority)
					continue;

				float value = property(element);
				if (value < 0f)
					continue;

				if (priority > bestPriority)
				{
					result = value;
					bestPriority = priority;
				}
				else if (value > result)
				{
					result = value;
				}
			}
			return result;
		}
	}
}
