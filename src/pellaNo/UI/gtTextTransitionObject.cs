/*
 * Fades a background image and a text as one alpha value, read from the background first, then the
 * text, and starts hidden when a background is assigned.
 */
using UnityEngine;

namespace pellaNo.UI
{
	public class gtTextTransitionObject : gtUIObject
	{
		public gtUIText displayText;
		public gtImage background;
		
		public override float Alpha 
		{ get {
				if(background)
				{
					return background.Alpha;
				}
				if(displayText)
				{
					return displayText.Alpha;
				}
				return base.Alpha;
			}
			set {
				if(background != null)
				{
					background.Alpha = value;
				}
				if(displayText != null)
				{
					displayText.Alpha = value;
				}
			}
		}
		
		
		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
			
			// With a background assigned, both parts start at alpha 0 and the object is
			// deactivated.
			if(background)
			{
				background.Alpha = 0;
				displayText.Alpha = 0;
				gameObject.SetActive(false);
			}
		}
		
	}
}
