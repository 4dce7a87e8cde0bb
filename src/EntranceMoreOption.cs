/*
 * Holds the More and Back buttons of a paged entrance list. Setup shows each button as asked and
 * stores a start index, and each click handler passes that index back to its stored callback.
 */
using System;
using UnityEngine;

public class EntranceMoreOption : MonoBehaviour
{
    [SerializeField] GameObject moreButton = null;
    [SerializeField] GameObject backButton = null;

    int startIndex;

    Action<int> moreCallback;
    Action<int> backCallback;

    public void Setup(int startIndex, bool showMore, bool showBack, Action<int> moreCallback, Action<int> backCallback)
    {
        moreButton.SetActive(showMore);
        backButton.SetActive(showBack);

        this.startIndex = startIndex;

        this.moreCallback = moreCallback;
        this.backCallback = backCallback;
    }

    public void MoreButtonClicked()
    {
        moreCallback(startIndex);
    }

    public void BackButtonClicked()
    {
        backCallback(startIndex);
    }
}
