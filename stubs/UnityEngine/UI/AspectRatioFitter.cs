// Stand-in for Unity's UnityEngine.UI.AspectRatioFitter: holds the width-to-height ratio its element keeps.
// Unity's default mode (None) resizes nothing, and the stand-in has no other mode.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class AspectRatioFitter : UIBehaviour
	{
		public float aspectRatio { get; set; } = 1f;
	}
}
