using UnityEngine;

/// <summary>
/// One texture atlas known to gtAtlasManager: the material whose main texture holds the packed
/// sprites.
/// </summary>
public class gtTextureAtlas
{
    public Material AtlasMaterial { get; set; }
}
