// Stand-in for Unity's UnityEngine.UI.Image: a sprite with its draw type and fill settings as data.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic, ILayoutElement
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
		}

		public enum FillMethod
		{
			Radial360 = 4,
		}

		Sprite imageSprite;
		float amount = 1f;

		public Sprite sprite
		{
			get { return imageSprite; }
			set
			{
				if (imageSprite == value)
					return;
				imageSprite = value;
				SetAllDirty();
			}
		}

		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;

		/// <summary>
		/// How much of a filled image shows, kept between 0 and 1.
		/// </summary>
		public float fillAmount
		{
			get { return amount; }
			set { amount = Mathf.Clamp01(value); }
		}

		/// <summary>
		/// Gives the element the size of its sprite's rectangle; without a sprite nothing changes.
		/// </summary>
		public override void SetNativeSize()
		{
			if (sprite == null)
				return;
			rectTransform.sizeDelta = sprite.rect.size;
		}

		#region ILayoutElement

		// The sprite's size is the preferred size of a simple or filled image, as in Unity. A sliced
		// or tiled one prefers the size of its sprite's borders there; the stand-in's sprites have
		// no borders, so it prefers none.
		public virtual float minWidth { get { return 0f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredWidth { get { return SpriteSizeOnAxis(0); } }
		public virtual float preferredHeight { get { return SpriteSizeOnAxis(1); } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		float SpriteSizeOnAxis(int axis)
		{
			if (sprite == null || type == Type.Sliced || type == Type.Tiled)
				return 0f;
			return axis == 0 ? sprite.rect.width : sprite.rect.height;
		}

		#endregion
	}
}
