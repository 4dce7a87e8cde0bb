/*
 * Represents a placed VIP character in a selfie scene that takes pointer clicks and shows a locked
 * state. The VIP and its emotion are locked separately; either one turns on the lock icon and
 * tints the character's flash scene. The tint is applied by a coroutine that waits until the
 * character factory has produced its display object, and only after SetUp has supplied the
 * factory. Clicks anywhere inside the object's rect are claimed, but only a click on the visible
 * delete button raises OnDeleteButton.
 */
using System.Collections;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using UnityEngine;

public class SelfieKrewVip : MonoBehaviour, ISelfieClickListener {
    public delegate void KrewVipDelegate();

    public event KrewVipDelegate OnDeleteButton;

    [SerializeField] private RectTransform deleteButtonRect;
    [SerializeField] private GameObject lockIcon;

    private gtCharacterFactory krewVipFactory;
    private RectTransform selectableRect;
    private bool isVipLocked;
    private bool isEmotionLocked;
    /// <summary>
    /// White means no tint until SetUp supplies the lock colour.
    /// </summary>
    private Color lockedTintColour = Color.white;

    public ISelfieCustData vipData;
    public ISelfieCustData emotionData;

    public void SetVipLocked(bool isLocked) {
        isVipLocked = isLocked;
        UpdateLockedState();
    }

    public void SetEmotionLocked(bool isLocked) {
        isEmotionLocked = isLocked;
        UpdateLockedState();
    }

    public void SetUp(gtCharacterFactory factory, Color lockTintColour) {
        krewVipFactory = factory;
        lockedTintColour = lockTintColour;
    }

    private void Awake() {
        selectableRect = transform as RectTransform;
    }

    public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam) {
        return IsScreenPositionInDeleteButton(screenPosition, eventCam) || 
                RectTransformUtility.RectangleContainsScreenPoint(selectableRect, screenPosition, eventCam);
    }

    public void HandleClick(Vector3 screenPosition, Camera eventCam) {
        if (IsScreenPositionInDeleteButton(screenPosition, eventCam) && OnDeleteButton != null) {
            OnDeleteButton.Invoke();
        }
    }

    /// <summary>
    /// Does nothing before SetUp; a lock change made then shows only once a setter runs again after
    /// SetUp.
    /// </summary>
    private void UpdateLockedState() {
        if (krewVipFactory != null) {
            bool shouldShowLockIcon = isVipLocked || isEmotionLocked;
            lockIcon.SetActive(shouldShowLockIcon);
            // Stopping earlier coroutines keeps an older pending tint from landing after a newer
            // one.
            StopAllCoroutines();
            // Coroutines cannot start on an inactive object, so the tint is skipped while hidden.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(SetTintColor(krewVipFactory, shouldShowLockIcon));
            }
        }
    }

    private IEnumerator SetTintColor(gtCharacterFactory factory, bool shouldDisplayAsLocked) {
        while (factory.GetDisplayObjectInstance() == null) {
            yield return null;
        }

        gtFlashScene flashScene = krewVipFactory.GetDisplayObjectInstance().GetComponent<gtFlashScene>();
        if (flashScene != null) {
            flashScene.tintColour = shouldDisplayAsLocked ? lockedTintColour : Color.white;
        }
    }

    private bool IsScreenPositionInDeleteButton(Vector3 screenPosition, Camera eventCam) {
        return deleteButtonRect.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(deleteButtonRect, screenPosition, eventCam);
    }
}
