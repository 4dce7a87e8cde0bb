/*
 * Shows or hides the player's lock icon and applies the given tint to the first flash scene found
 * under the character factory.
 */
using UnityEngine;

public class SelfiePlayer : MonoBehaviour
{
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private pellaNo.GameSystems.gtCharacterFactory playerCharFactory;
    public ISelfieCustData emotionData;

    public void SetLocked(bool isLocked, Color tintColour) {
        lockIcon.SetActive(isLocked);

        // If no flash scene is found the tint is skipped and not retried.
        pellaNo.Rendering.gtFlashScene flashScene = playerCharFactory.GetComponentInChildren<pellaNo.Rendering.gtFlashScene>();
        if (flashScene != null) {
            flashScene.tintColour = tintColour;
        }
    }
}
