// Stand-in for Unity's engine types about the device: Screen, Input (+ KeyCode), SystemInfo, Profiler,
// TouchScreenKeyboard (+ TouchScreenKeyboardType), Handheld and FullScreenMovieControlMode. Plain values; the
// on-screen keyboard is an object whose text and active flag the game (or a test) sets.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public enum KeyCode
	{
		Escape = 27,
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;

		static KeyCode pressedKey;
		static int pressedFrame = -1;

		/// <summary>True during the one frame in which the key was pressed (the device's part: PressKey).</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return pressedKey == key && pressedFrame == Time.frameCount;
		}

		/// <summary>The device side: the key goes down in the next frame and is up again after it.</summary>
		public static void PressKey(KeyCode key)
		{
			pressedKey = key;
			pressedFrame = Time.frameCount + 1;
		}

		/// <summary>A new boot: a key pressed on the last device does not go down on this one.</summary>
		internal static void Reset()
		{
			pressedFrame = -1;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
	}

	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
	}

	/// <summary>Full-screen movies: nothing is shown here; the call is written to standard output.</summary>
	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			System.Console.WriteLine("Handheld.PlayFullScreenMovie(\"" + path + "\", " + controlMode + ")");
			return true;
		}
	}

	public enum FullScreenMovieControlMode
	{
		Hidden = 3,
	}

	public enum TouchScreenKeyboardType
	{
		ASCIICapable = 1,
	}

	public sealed class TouchScreenKeyboard
	{
		TouchScreenKeyboard(string text)
		{
			this.text = text;
			active = true;
		}

		/// <summary>
		/// Opens a keyboard holding the text; it stays active until closed (active = false: done).
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			shown = new TouchScreenKeyboard(text);
			return shown;
		}

		static TouchScreenKeyboard shown;

		/// <summary>The device side: the keyboard on the screen, if one is open, or null.</summary>
		public static TouchScreenKeyboard Shown
		{
			get { return shown != null && shown.active ? shown : null; }
		}

		public string text { get; set; }
		public bool active { get; set; }
		public bool wasCanceled { get; internal set; }
	}
}
