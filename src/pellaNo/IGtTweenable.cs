using UnityEngine;

/// <summary>
/// A UI element that gtTweener can animate: gtImage, gtUIText and gtToggle. The members are the
/// ones gtTweener uses, of those the classes implement under "#region IGtTweenable".
/// </summary>
public interface IGtTweenable
{
	GameObject gameObject { get; }

	float Alpha { get; set; }

	Vector3 Position { get; set; }

	Vector2 AnchoredPosition { get; set; }

	Vector2 SizeDelta { get; set; }

	void OnFadeTween(float fadeAmount);
}
