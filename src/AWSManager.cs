using System;
using pellaNo.Objects;

/// <summary>
/// Uploads files (selfie and post images) to the storage bucket and key the server hands out.
/// </summary>
public class AWSManager : gtComponent
{
	public void UploadFile(string bucket, string key, string filePath)
	{
		throw new NotImplementedException();
	}
}
