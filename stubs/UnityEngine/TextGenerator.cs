// Stand-in for Unity's engine types TextGenerator and TextGenerationSettings: text is measured plainly
// (each character half the font size wide, lines the font size times the line spacing high).
namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public int fontSize;
		public float lineSpacing;
		public float scaleFactor;
		public Vector2 generationExtents;
	}

	public sealed class TextGenerator
	{
		/// <summary>
		/// The width of the longest line, unwrapped.
		/// </summary>
		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			float widest = 0f;
			foreach (string line in (str ?? "").Split('\n'))
				widest = Mathf.Max(widest, line.Length * CharWidth(settings));
			return widest;
		}

		/// <summary>
		/// The height of the text wrapped at the settings' width (a width of 0 does not wrap).
		/// </summary>
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			if (string.IsNullOrEmpty(str))
				return 0f;
			float width = settings.generationExtents.x;
			int perLine = width > 0f ? Mathf.Max(1, (int)(width / CharWidth(settings))) : int.MaxValue;
			int lines = 0;
			foreach (string line in str.Split('\n'))
				lines += line.Length == 0 ? 1 : (line.Length - 1) / perLine + 1;
			float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
			return lines * FontSize(settings) * spacing;
		}

		static float FontSize(TextGenerationSettings settings)
		{
			return (settings.fontSize > 0 ? settings.fontSize : 14) * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
		}

		static float CharWidth(TextGenerationSettings settings) { return FontSize(settings) * 0.5f; }
	}
}
