using System.Collections.Generic;

namespace pellaNo.Rendering
{
	/// <summary>
	/// One customization slot of a character ("tops", "eye", "makeup"...): the pieces it can show,
	/// in order, and the colour category that tints it.
	/// One class under two names, like Customization: the global CustomizationSlot is an alias of
	/// this one (the flash scene data's slot table holds these, and CustScreen reads its entries as
	/// pellaNo.Rendering.CustomizationSlot).
	/// </summary>
	public class CustomizationSlot
	{
		/// <summary>Name shown for selection 0, when the slot shows nothing.</summary>
		public const string NoneName = "None";

		public string name = string.Empty;
		public string ColourCategory = string.Empty;
		public List<Customization> customizations = new List<Customization>();

		/// <summary>
		/// The slot's choices by selection number: 0 is "None", and n is customizations[n - 1]
		/// (the numbering SerializedCust.SelectedCust uses).
		/// </summary>
		public string[] CustomizationNames
		{
			get
			{
				string[] names = new string[customizations.Count + 1];
				names[0] = NoneName;
				for (int i = 0; i < customizations.Count; i++)
				{
					names[i + 1] = customizations[i].name;
				}
				return names;
			}
		}
	}
}
