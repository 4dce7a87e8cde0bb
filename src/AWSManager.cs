using System;
using System.IO;
using pellaNo.Web;
using pellaNo.Objects;

/// <summary>
/// Uploads files (selfie and post images) to the storage bucket and key the server hands out.
/// </summary>
public class AWSManager : gtComponent
{
	private const string UploadSalt = "SALT_UPLOAD_PLACEHOLDER";

	/// <summary>
	/// Sends the file's bytes to the bucket's key (at the game's server, which keeps the storage).
	/// </summary>
	public void UploadFile(string bucket, string key, string filePath)
	{
		if (!File.Exists(filePath))
		{
			gtLogger.LogError("aws", "No file {0} to upload.", filePath);
			return;
		}

		gtRequest request = gtRequest.GetRequestGameObject("UploadFileRequest");
		request.Init();
		request.SetEndpoint(string.Format("/upload/{0}/{1}", bucket, key));
		request.Method = gtRequest.RequestMethod.Post;
		request.ByteData = File.ReadAllBytes(filePath);
		request.CallOnComplete += response => gtLogger.Log("aws", "Upload of {0} to {1}/{2}: {3}", filePath, bucket, key, response.StatusCode);
		request.SendBinaryFile(UploadSalt);
	}
}
