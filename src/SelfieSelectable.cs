/*
 * Toggles a selection border and delete button together and raises OnSelectedStateChanged only
 * when the border's state really changes.
 */
using UnityEngine;

public class SelfieSelectable : MonoBehaviour {
    public delegate void SelectableDelegate(bool isSelected);

    public event SelectableDelegate OnSelectedStateChanged;

    [SerializeField] protected GameObject selectedBorder;
    [SerializeField] protected GameObject deleteButton;

    public bool IsSelected {
        set {
            // The previous state is read from the border, so setting the same value twice notifies
            // once.
            var orginalState = selectedBorder.activeSelf;
            selectedBorder.SetActive(value);
            deleteButton.SetActive(value);

            if (OnSelectedStateChanged != null && orginalState != value) {
                OnSelectedStateChanged.Invoke(value);
            }
        }
    }

    void OnDisable() {
        // Disabling deselects, so a hidden item never stays selected, and listeners are told if it
        // was.
        IsSelected = false;
     }
}
