/*
 * Builds a layered customization icon by collecting sprites from a shared icon cache into an
 * ordered list, each flagged for whether it takes a tint, then passing the sprites and per-layer
 * colours to a LayeredSprite renderer that draws into a gtImage. SetUpStoreIcon may first add a
 * base feature layer chosen by colour category and player sex, then gathers the customization's
 * numbered layers, then renders. SetUpDefaultIcon instead puts one cached sprite straight on the
 * image. Both setup methods clear colouredSprites first, so only the latest call's layers are
 * rendered.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Rendering;
using pellaNo.UI;

/// <summary>
/// Creates the Customization Icon.
/// </summary>
public class CustItemIcon : MonoBehaviour
{
  /// <summary>
  /// Cache keys ending in this suffix mark sprites that take the tint colour.
  /// </summary>
  private const string IconColourableSuffix = "_colourable";

  // Store the colour and image together to guarantee they are in step
  private struct ColouredSprite
  {
    public Sprite sprite;
    public bool isColoured;
  }

  [SerializeField]
  private gtImage iconPrefab = null;

  [SerializeField]
  private GameObject iconPlaceholder = null;

  [SerializeField]
  private LayeredSprite layeredSprite = null;

  private List<ColouredSprite> colouredSprites = new List<ColouredSprite>();

  // Sets up the store icon based on provided Metarig Scriptables
  public void SetUpStoreIcon(StoreItem item, Customization customization, Color colour = new Color())
  {
    colouredSprites.Clear();
    Player player = GameManager.Instance.GetGtComponent<Player>();

    // Layer numbering starts at 1; when a base feature sprite is added it takes layer 1, so the
    // customization lookup starts at "_[2]" and skips the unsuffixed fallback that only layer 1
    // gets.
    int layer = 1;
    string iconName = string.Empty;
    bool isColoured = false;

    // Unmatched categories, and beard_colour for a non-boy player, leave iconName empty, so no
    // base layer is added.
    switch(item.ColourCategory){
      case "eye_colour":
        if (player.Sex == Player.SexType.boy)
          iconName = "iris_boy_eye_[1]_colourable";
        else
          iconName = "iris_girl_eye_[1]_colourable";
        isColoured = true;
        break;
      case "eyebrow_colour":
        if (player.Sex == Player.SexType.boy)
          iconName = "eye_boy_eyebrow_[1]";
        else
          iconName = "eye_girl_eyebrow_[1]";
        break;
      case "beard_colour":
        if (player.Sex == Player.SexType.boy)
          iconName = "head_boy_facialhair_[1]";
        break;
      case "hair_colour":
        if (player.Sex == Player.SexType.boy)
          iconName = "head_boy_hair_[1]";
        else
          iconName = "head_girl_hair_[1]";
        break;
    }
    var iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
    Sprite icon = null;
    if (iconCache != null && !string.IsNullOrEmpty(iconName))
    {
      icon = iconCache.GetIconFromCache(iconName);
      if (icon != null)
      {
        var cSprite = new ColouredSprite();
        cSprite.sprite = icon;
        cSprite.isColoured = isColoured;

        colouredSprites.Add(cSprite);
        layer++;
      }
    }

    // Get sprites for all layers
    GetIconSprites(layer, customization, isColoured, iconCache);

    // If the colours aren't provided, use the argument in customization
    if (colour == new Color())
      colour = customization.iconColor;

    // A colour equal to new Color() (transparent black) counts as not provided and is replaced by
    // customization.iconColor above, so that exact colour cannot be requested.
    GenerateImageWithColour(colour);
  }

  public void SetUpDefaultIcon(string iconName)
  {
    colouredSprites.Clear();
    var iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
    Sprite icon = null;
    if (iconCache != null)
      icon = iconCache.GetIconFromCache(iconName);

    gtImage gtImage = null;
    if (iconPlaceholder.GetComponent<gtImage>())
    {
      gtImage = iconPlaceholder.GetComponent<gtImage>();
    }
    else
    {
      gtImage = MakeIcon();
      // Pointing the placeholder at the new image lets later calls find the gtImage on it
      // directly.
      iconPlaceholder = gtImage.gameObject;
    }
    // Both resolutions get the same sprite, which is null when the cache or the key is missing.
    gtImage.sprite = icon;
    gtImage.sprite2x = icon;
  }

  /// <summary>
  /// Generate the icon by sending the list of sprites to layered sprites image generator
  /// </summary>
  public void GenerateImageWithColour(Color colour)
  {
    var sprites = new List<Sprite>();
    var colours = new List<Color>();

    foreach (ColouredSprite cSprite in colouredSprites)
    {
      // Unflagged layers get white, and the sprite and colour lists stay index-aligned for
      // GenerateImage.
      Color itemColour = Color.white;
      if (cSprite.isColoured)
        itemColour = colour;

      colours.Add(itemColour);
      sprites.Add(cSprite.sprite);
    }

    // Send all the sprite and colour information to layered sprite to generate the final icon
    if (layeredSprite != null)
    {
      gtImage gtImage = null;
      if (iconPlaceholder.GetComponent<gtImage>())
      {
        gtImage = iconPlaceholder.GetComponent<gtImage>();
      }
      else
      {
        gtImage = MakeIcon();
        iconPlaceholder = gtImage.gameObject;
      }
      layeredSprite.GenerateImage(sprites.ToArray(), colours.ToArray(), gtImage);
    }
  }

  /// <summary>
  /// Get a list of sprites relevant to the layers
  /// </summary>
  private void GetIconSprites(int layer, Customization customization, bool coloured, CustIconCache iconCache = null)
  {
    if (customization == null)
      return;

    string icon = customization.icon;
    Sprite shirtOverlay = null;
    if (iconCache != null)
    {
      // Per layer n the keys are tried as icon_[n]_colourable, then icon_[n], and for n = 1 only
      // icon_colourable, then icon. The loop stops at the first number with no match, so layers
      // must be numbered without gaps. Example: with "shirt_[1]" and "shirt_[2]_colourable"
      // cached, two layers are added, the second tinted.
      do
      {
        var suffix = "_[" + layer + "]";
        shirtOverlay = null;
        // Reset on every pass, so the value passed in by the caller is never used.
        coloured = false;

        shirtOverlay = iconCache.GetIconFromCache(icon + suffix + IconColourableSuffix);
        if (shirtOverlay == null)
        {
          shirtOverlay = iconCache.GetIconFromCache(icon + suffix);
          if (shirtOverlay == null && layer == 1)
          {
            shirtOverlay = iconCache.GetIconFromCache(icon + IconColourableSuffix);
            if (shirtOverlay == null)
            {
              shirtOverlay = iconCache.GetIconFromCache(icon);
            }
            else
            {
              coloured = true;
            }
          }
        }
        else
        {
          coloured = true;
        }

        if (shirtOverlay != null)
        {
          // Any non-white iconColor tints every found layer, colourable or not.
          if (!coloured && customization.iconColor != Color.white)
            coloured = true;

          var cSprite = new ColouredSprite();
          cSprite.sprite = shirtOverlay;
          cSprite.isColoured = coloured;
          colouredSprites.Add(cSprite);

          layer++;
        }
      } while (shirtOverlay != null);
    }
  }

  /// <summary>
  /// Creates an icon if one isn't present
  /// </summary>
  private gtImage MakeIcon()
  {
    // Without a prefab this returns null.
    if (iconPrefab != null)
    {
      gtImage gtImage = Instantiate(iconPrefab);
      gtImage.transform.SetParent(iconPlaceholder.transform);
      // Zero offsets put the rect's edges on its anchors.
      gtImage.GetComponent<RectTransform>().offsetMax = Vector2.zero;
      gtImage.GetComponent<RectTransform>().offsetMin = Vector2.zero;
      gtImage.transform.localScale = Vector3.one;
      return gtImage;
    }
    return null;
  }
}
