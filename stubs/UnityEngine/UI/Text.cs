// Stand-in for Unity's UnityEngine.UI.Text: the string, font and size of a UI label, measured through a
// TextGenerator; the stand-in draws nothing.
using System;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic, ILayoutElement
	{
		protected string m_Text = String.Empty;

		Font textFont;
		int textFontSize = 14;
		TextGenerator generator;

		/// <summary>
		/// Null is stored as the empty string.
		/// </summary>
		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					if (String.IsNullOrEmpty(m_Text))
						return;
					m_Text = String.Empty;
					SetVerticesDirty();
				}
				else if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		public Font font
		{
			get { return textFont; }
			set
			{
				if (textFont == value)
					return;
				textFont = value;
				SetAllDirty();
			}
		}

		public int fontSize
		{
			get { return textFontSize; }
			set
			{
				if (textFontSize == value)
					return;
				textFontSize = value;
				SetAllDirty();
			}
		}

		public FontStyle fontStyle { get; set; }

		/// <summary>
		/// The generator that measures this text; made once and kept.
		/// </summary>
		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (generator == null)
					generator = new TextGenerator();
				return generator;
			}
		}

		/// <summary>
		/// The settings that draw this text within the given extents; an extent of 0 leaves that
		/// direction unbounded, so a width of 0 measures the text on one line.
		/// </summary>
		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			TextGenerationSettings settings = new TextGenerationSettings();
			settings.generationExtents = extents;
			settings.fontSize = fontSize;
			settings.lineSpacing = 1f;
			settings.scaleFactor = 1f;
			return settings;
		}

		/// <summary>
		/// Called when the font's glyph texture was rebuilt: the text has to be drawn again.
		/// </summary>
		public void FontTextureChanged()
		{
			SetVerticesDirty();
		}

		#region ILayoutElement

		// As in Unity: the preferred width is the text on one line, the preferred height the text
		// wrapped at the element's current width.
		public virtual float minWidth { get { return 0f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredWidth { get { return cachedTextGenerator.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); } }
		public virtual float preferredHeight
		{
			get
			{
				RectTransform rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0f;
				return cachedTextGenerator.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(width, 0f)));
			}
		}
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		#endregion
	}
}
