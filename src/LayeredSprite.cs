/*
 * Builds a layered image by copying a material and feeding it up to five sprite textures with tint
 * colours.
 */
using UnityEngine;
using pellaNo.UI;

public class LayeredSprite : MonoBehaviour {

  [SerializeField]
  private Material layeredMatPrefab = null;

  public void GenerateImage(Sprite[] sourceSprites, Color[] sourceColours, gtImage baseImage) {
    if (this.layeredMatPrefab != null) {
      Material mat = new Material(this.layeredMatPrefab);

      if (mat != null) {
        baseImage.material = mat;

        for (int i = 0; i < 5; ++i) {
          // Slots beyond the sprite count stay unset, e.g. three sprites fill texArray0–2 and
          // color0–2; sourceColours needs at least that many entries.
          if (sourceSprites.Length >= i + 1) {
            mat.SetTexture(string.Format("texArray{0}", i), sourceSprites[i].texture);
            mat.SetColor(string.Format("color{0}", i), sourceColours[i]);
          }
        }
      }
    }
  }
}
