/// <summary>
/// Names one asset: the folder it sits in (under Resources, or inside a bundle), its file name
/// and its extension (e.g. ".prefab"; often empty). Resources are looked up by
/// <see cref="ResourcePath"/>, which has no extension, as Resources.Load expects.
/// </summary>
public class AssetPath
{
	public AssetPath(string directory, string fileName, string extension = "")
	{
		Directory = directory ?? string.Empty;
		FileName = fileName ?? string.Empty;
		Extension = extension ?? string.Empty;
	}

	public string Directory { get; private set; }

	public string FileName { get; private set; }

	public string Extension { get; private set; }

	/// <summary>
	/// Folder and file name joined with one '/', without the extension: ("Characters/", "boy")
	/// and ("Characters", "boy") both give "Characters/boy"; an empty folder gives the name alone.
	/// </summary>
	public string ResourcePath
	{
		get
		{
			if (string.IsNullOrEmpty(Directory))
			{
				return FileName;
			}
			return Directory.EndsWith("/") ? Directory + FileName : Directory + "/" + FileName;
		}
	}

	public override string ToString()
	{
		return ResourcePath + Extension;
	}
}
