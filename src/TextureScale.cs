using System;
using UnityEngine;

/// <summary>
/// Resizes textures in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Resizes texture to width by height, sampling bilinearly.
    /// </summary>
    public static void Bilinear(Texture2D texture, int width, int height)
    {
        throw new NotImplementedException();
    }
}
