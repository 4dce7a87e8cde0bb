using UnityEngine;

/// <summary>
/// A UI element that gtTweener can animate: gtImage, gtUIText and gtToggle. The members are the
/// ones those classes implement under "#region IGtTweenable".
/// </summary>
public interface IGtTweenable
{
	GameObject gameObject { get; }

	RectTransform rectTransform { get; }

	float Alpha { get; set; }

	Color Colour { get; set; }

	Vector2 Dimensions { get; set; }

	Vector3 LocalScale { get; set; }

	Vector3 LocalPosition { get; set; }

	Vector3 Position { get; set; }

	Vector2 AnchoredPosition { get; set; }

	Vector2 SizeDelta { get; set; }

	void OnFadeTween(float fadeAmount);

	void OnChildAlphaTween(float alpha, float progress);

	void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback);

	void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback);
}
