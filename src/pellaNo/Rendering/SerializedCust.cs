using System;
using UnityEngine;

namespace pellaNo.Rendering
{
	/// <summary>
	/// What one slot of a flash scene shows, as stored on the scene: the slot's name, the selected
	/// piece (0 = none, n = the slot's customizations[n - 1]), its tint, and whether the slot must
	/// always show something (a mandatory slot cannot be emptied).
	/// One class under two names, like Customization: the global SerializedCust is an alias of this
	/// one.
	/// </summary>
	[Serializable]
	public class SerializedCust
	{
		public string SlotName = string.Empty;

		public int SelectedCust;

		public Color SelectedColour = Color.white;

		public bool Manditory;
	}
}
