// Stand-in for Unity's UnityEngine.UI.Selectable, Navigation and SpriteState: the base of the controls,
// with its interactable flag, target graphic, navigation and transition settings as data.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// How keyboard or controller navigation leaves a control.
	/// </summary>
	public struct Navigation
	{
		public enum Mode
		{
			None = 0,
			Automatic = 3,
		}

		public Mode mode { get; set; }
	}

	/// <summary>
	/// The sprites a control with the SpriteSwap transition shows in each state.
	/// </summary>
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			ColorTint = 1,
			SpriteSwap = 2,
		}

		Graphic targetGraphicValue;
		bool interactableValue = true;
		Navigation navigationValue = new Navigation { mode = Navigation.Mode.Automatic };

		public bool interactable
		{
			get { return interactableValue; }
			set { interactableValue = value; }
		}

		public Navigation navigation
		{
			get { return navigationValue; }
			set { navigationValue = value; }
		}

		public Transition transition { get; set; } = Transition.ColorTint;
		public SpriteState spriteState { get; set; }

		/// <summary>
		/// The target graphic when it is an Image.
		/// </summary>
		public Image image { get { return targetGraphicValue as Image; } }

		/// <summary>
		/// Interactable while its own flag is set; the stand-in has no canvas groups to turn it off.
		/// </summary>
		public virtual bool IsInteractable() { return interactableValue; }

		/// <summary>
		/// As in Unity, a control with no target graphic takes the graphic on its own object.
		/// </summary>
		protected override void Awake()
		{
			if (targetGraphicValue == null)
				targetGraphicValue = GetComponent<Graphic>();
			base.Awake();
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}
}
