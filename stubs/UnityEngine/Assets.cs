// Stand-in for Unity's engine asset types Texture, Texture2D, Sprite, Material, Font, CharacterInfo,
// FontStyle and AudioClip: blank data holders (nothing is drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// A valid PNG of the texture's size, all transparent (the stand-in holds no pixels).
		/// </summary>
		public byte[] EncodeToPNG() { return ImageBytes.BlankPng(width, height); }

		/// <summary>
		/// A valid JPEG of one grey pixel (the stand-in holds no pixels).
		/// </summary>
		public byte[] EncodeToJPG(int quality) { return ImageBytes.BlankJpeg(); }

		/// <summary>
		/// Takes PNG or JPEG bytes as the texture's image; false when there are none (the stand-in
		/// keeps no pixels).
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }

		/// <summary>The texture's pixels, row by row from the bottom; all transparent until set.</summary>
		Color[] pixels;

		/// <summary>A copy of the pixels, row by row from the bottom (width * height of them).</summary>
		public Color[] GetPixels()
		{
			return pixels != null ? (Color[])pixels.Clone() : new Color[width * height];
		}

		/// <summary>Sets every pixel, row by row from the bottom; there must be width * height of them.</summary>
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != width * height)
				throw new ArgumentException("SetPixels needs width * height colours");
			pixels = (Color[])colors.Clone();
		}

		/// <summary>Changes the texture's size; its pixels are undefined after (here: transparent).</summary>
		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = null;
			return true;
		}

		/// <summary>Uploads the pixels to the graphics card (the stand-in has none).</summary>
		public void Apply() { }
	}

	public sealed class Sprite : Object
	{
		internal Sprite(Texture2D texture, Rect rect)
		{
			this.texture = texture;
			this.rect = rect;
		}

		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		/// <summary>A blank material asset (Resources.Load's placeholder).</summary>
		internal Material(string name)
		{
			this.name = name;
		}

		public Material(Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture mainTexture
		{
			get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
			set { textures["_MainTex"] = value; }
		}

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
	}

	public enum FontStyle
	{
		Normal = 0,
	}

	public struct CharacterInfo
	{
	}

	public sealed class Font : Object
	{
		public Font(string name) { this.name = name; }

		public CharacterInfo[] characterInfo { get; set; }

		/// <summary>
		/// Unity renders the glyphs into the font texture; the stand-in has none to render.
		/// </summary>
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		/// <summary>
		/// Seconds; a placeholder clip is empty.
		/// </summary>
		public float length { get; internal set; }
	}
}
