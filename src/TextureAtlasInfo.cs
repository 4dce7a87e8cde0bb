/// <summary>
/// One texture atlas entry of gtGameManager.textureAtlases, handed to gtAtlasManager.Initialize:
/// the atlas material, whose name is the atlas name.
/// </summary>
[System.Serializable]
public class TextureAtlasInfo
{
	public UnityEngine.Material material;
}
