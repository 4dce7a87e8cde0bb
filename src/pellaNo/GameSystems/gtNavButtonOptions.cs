/*
 * Abstract base for components placed beside a gtNavigationButton that present several location
 * choices; Awake caches that button, and subclasses implement the setup, opening, closing, project
 * lookup and option removal.
 */
using UnityEngine;
using pellaNo.Objects;

namespace pellaNo.GameSystems
{
	[RequireComponent(typeof(gtNavigationButton))]
	public abstract class gtNavButtonOptions : MonoBehaviour
	{
		public bool IgnoreCosts;
		
		protected gtNavigationButton navButton;
		
		protected bool isShowingOptions;
		
		
		public void Awake()
		{
			navButton = gameObject.GetComponent<gtNavigationButton>();
		}
		
		
		public abstract void SetupLocationChoices();
		
		public abstract void OpenLocationChoices();
		
		public abstract int CheckLocationForProject();
		
		public abstract void CloseLocationChoices(gtEvent pEvent);
		
		public abstract void RemoveOptionButton(gtTweenEvent pEvent);
	}
}
