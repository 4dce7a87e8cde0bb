using System.Collections.Generic;

/// <summary>
/// The texture atlases the game manager was given (gtGameManager.textureAtlases), looked up by
/// name: the name of the atlas material.
/// </summary>
public static class gtAtlasManager
{
	private static readonly Dictionary<string, gtTextureAtlas> atlases = new Dictionary<string, gtTextureAtlas>();

	/// <summary>
	/// Replaces the known atlases with these. Entries without a material are skipped; a later
	/// entry with the same name wins.
	/// </summary>
	public static void Initialize(TextureAtlasInfo[] atlasInfos)
	{
		atlases.Clear();
		if (atlasInfos == null)
		{
			return;
		}

		for (int i = 0; i < atlasInfos.Length; ++i)
		{
			TextureAtlasInfo info = atlasInfos[i];
			if (info == null || info.material == null)
			{
				gtLogger.LogWarning("atlas", "Texture atlas {0} has no material.", i);
				continue;
			}

			gtTextureAtlas atlas = new gtTextureAtlas();
			atlas.AtlasMaterial = info.material;
			atlases[info.material.name] = atlas;
		}
	}

	/// <summary>Null when no atlas has exactly that name.</summary>
	public static gtTextureAtlas GetAtlasByName(string atlasName)
	{
		gtTextureAtlas atlas;
		if (atlasName != null && atlases.TryGetValue(atlasName, out atlas))
		{
			return atlas;
		}
		return null;
	}

	/// <summary>Like GetAtlasByName, ignoring case.</summary>
	public static gtTextureAtlas GetAtlasByNameLowerCase(string atlasName)
	{
		if (atlasName == null)
		{
			return null;
		}

		string lowerName = atlasName.ToLowerInvariant();
		foreach (KeyValuePair<string, gtTextureAtlas> entry in atlases)
		{
			if (entry.Key.ToLowerInvariant() == lowerName)
			{
				return entry.Value;
			}
		}
		return null;
	}

	/// <summary>Forgets every atlas (the game manager is going away).</summary>
	public static void Cleanup()
	{
		atlases.Clear();
	}
}
