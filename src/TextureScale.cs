using UnityEngine;

/// <summary>
/// Resizes textures in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Resizes texture to width by height, sampling bilinearly: each new pixel is the blend of the
    /// four old pixels around the point it maps to.
    /// </summary>
    public static void Bilinear(Texture2D texture, int width, int height)
    {
        Color[] source = texture.GetPixels();
        int sourceWidth = texture.width;
        int sourceHeight = texture.height;
        Color[] scaled = new Color[width * height];

        // A new pixel's centre maps back onto the old grid; with 4 old pixels to 2 new ones, new
        // pixel 0 samples at old 0.5, between old pixels 0 and 1.
        float ratioX = (float)sourceWidth / width;
        float ratioY = (float)sourceHeight / height;
        for (int y = 0; y < height; y++)
        {
            float sourceY = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, sourceHeight - 1);
            int y0 = (int)sourceY;
            int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
            float fracY = sourceY - y0;
            for (int x = 0; x < width; x++)
            {
                float sourceX = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, sourceWidth - 1);
                int x0 = (int)sourceX;
                int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
                float fracX = sourceX - x0;
                Color bottom = Color.Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], fracX);
                Color top = Color.Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], fracX);
                scaled[y * width + x] = Color.Lerp(bottom, top, fracY);
            }
        }

        texture.Resize(width, height);
        texture.SetPixels(scaled);
        texture.Apply();
    }
}
