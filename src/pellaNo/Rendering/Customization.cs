using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.Rendering
{
	/// <summary>
	/// One piece a character's customization slot can show (a top, a hairstyle, a makeup...): its
	/// name, the slot it belongs to, its icon and icon tint, and the slots it hides when worn. The
	/// flash scene's data creates these for each of its slots.
	/// The game names this class both as pellaNo.Rendering.Customization and as Customization (in
	/// files without the namespace) and converts between the two names both ways, so they must be
	/// one class: the global name is an alias of this one
	/// (global using Customization = pellaNo.Rendering.Customization;).
	/// </summary>
	public class Customization
	{
		public string name = string.Empty;
		public string slot = string.Empty;
		public string icon = string.Empty;
		public Color iconColor = Color.white;
		public List<string> excludeSlots = new List<string>();
	}
}
