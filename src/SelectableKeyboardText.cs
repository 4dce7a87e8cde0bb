using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellaNo.UI;

// The selectable keyboard text. This controls the input for selectable keyboard text.
public class SelectableKeyboardText : KeyboardText, IPointerClickHandler {

	[SerializeField]
	private bool autoSelect = true;

	/// <summary>
	/// With autoSelect on, the keyboard opens as soon as the component starts.
	/// </summary>
	private void Start()
	{
		if (autoSelect)
		{
			SetKeyboardActive(true, text.text);
		}
	}

	private void Update()
	{
		// Polls the keyboard every frame since TouchScreenKeyboard reports state only through
		// polling.
		UpdateText();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		SetKeyboardActive(true, text.text);
	}
}
