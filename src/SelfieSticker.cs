/*
 * A sticker placed in a selfie scene that handles its own pointer clicks. CanHandlePointerEvent
 * claims any point on the sticker image or on its active delete or buy buttons, and HandleClick
 * raises the matching delegate; the buy button wins when both contain the point. SetLockedState
 * shows the buy button only while locked, so a locked sticker can be bought where it sits.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class SelfieSticker : MonoBehaviour, ISelfieClickListener {
    public delegate void StickerDelegate(SelfieCustOption stickerOption, gtImage sticker);

    [SerializeField] private gtImage stickerImage;
    [SerializeField] private RectTransform deleteButton;
    [SerializeField] private RectTransform buyButton;
    [SerializeField] private GameObject lockedIndicator;
    [SerializeField] private Color lockedOverlayColour;

    public SelfieCustOption selfieCustOption;
    /// <summary>
    /// These start as no-op lambdas, so they are non-null unless reassigned.
    /// </summary>
    public StickerDelegate OnDeleteButton = (stickerOption, sticker) => {};
    public StickerDelegate OnBuyButton = (stickerOption, sticker) => { };

    public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam) {
        return IsScreenPositionInRectTrans(deleteButton, screenPosition, eventCam) || IsScreenPositionInRectTrans(buyButton, screenPosition, eventCam) ||
               RectTransformUtility.RectangleContainsScreenPoint(stickerImage.rectTransform, screenPosition, eventCam);
    }

    public void HandleClick(Vector3 screenPosition, Camera eventCam) {
        if (IsScreenPositionInRectTrans(buyButton, screenPosition, eventCam) && OnBuyButton != null) {
            OnBuyButton.Invoke(selfieCustOption, stickerImage);
        } else if (IsScreenPositionInRectTrans(deleteButton, screenPosition, eventCam) && OnDeleteButton != null) {
            OnDeleteButton.Invoke(selfieCustOption, stickerImage);
        }
    }

    public void SetLockedState(bool isLocked, Color tintColour) {
        lockedIndicator.SetActive(isLocked);
        stickerImage.color = tintColour;
        buyButton.gameObject.SetActive(isLocked);
    }

    private bool IsScreenPositionInRectTrans(RectTransform rectTrans, Vector3 screenPosition, Camera eventCam) {
        // activeInHierarchy means a button hidden directly or through a parent never catches
        // clicks.
        return rectTrans.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rectTrans, screenPosition, eventCam);
    }
}
