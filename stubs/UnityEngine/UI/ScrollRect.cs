// Stand-in for Unity's UnityEngine.UI.ScrollRect: a view onto a content RectTransform. The scroll
// position is the content's anchored position (content anchored at the view's top left); setting it
// tells the onValueChanged listeners. There is no dragging or inertia, so velocity is only held.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		ScrollRectEvent valueChangedEvent = new ScrollRectEvent();

		public RectTransform content { get; set; }

		public Vector2 velocity { get; set; }

		public ScrollRectEvent onValueChanged
		{
			get { return valueChangedEvent; }
			set { valueChangedEvent = value; }
		}

		/// <summary>
		/// As in Unity, x runs from the view at the content's left edge (0) to its right edge (1), y
		/// from the bottom (0) to the top (1); content no larger than the view reads 0 across and 1
		/// down.
		/// </summary>
		public Vector2 normalizedPosition
		{
			get { return new Vector2(HorizontalPosition(), verticalNormalizedPosition); }
			set { SetContentPosition(value.x, value.y); }
		}

		public float verticalNormalizedPosition
		{
			get
			{
				float range = ScrollRange(1);
				return range > 0f ? Mathf.Clamp01(1f - content.anchoredPosition.y / range) : 1f;
			}
			set { SetContentPosition(HorizontalPosition(), value); }
		}

		float HorizontalPosition()
		{
			float range = ScrollRange(0);
			return range > 0f ? Mathf.Clamp01(-content.anchoredPosition.x / range) : 0f;
		}

		/// <summary>
		/// How far the content can move on an axis: its size beyond the view's.
		/// </summary>
		float ScrollRange(int axis)
		{
			if (content == null)
				return 0f;
			RectTransform view = GetComponent<RectTransform>();
			Rect viewRect = view != null ? view.rect : new Rect(0f, 0f, 0f, 0f);
			Rect contentRect = content.rect;
			float extra = axis == 0 ? contentRect.width - viewRect.width : contentRect.height - viewRect.height;
			return Mathf.Max(0f, extra);
		}

		/// <summary>
		/// Moves the content to the normalized position; a move that changes the position tells
		/// the listeners the new normalized position.
		/// </summary>
		void SetContentPosition(float x, float y)
		{
			if (content == null)
				return;

			Vector2 position = new Vector2(-Mathf.Clamp01(x) * ScrollRange(0), (1f - Mathf.Clamp01(y)) * ScrollRange(1));
			if (position == content.anchoredPosition)
				return;

			content.anchoredPosition = position;
			onValueChanged.Invoke(normalizedPosition);
		}
	}
}
