// Stand-in for Unity's engine types UnityEngine.WWW, Caching and AssetBundle. WWW does real HTTP (GET, or
// POST when given data) through one shared HttpClient, and reads file:// URLs; a file downloaded without
// error is a plain AssetBundle named after it (holding no assets); nothing is ever cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		internal AssetBundle(string name) { this.name = name; }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool CleanCache() { return true; }
		public static bool IsVersionCached(string url, int version) { return false; }
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string requestUrl;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool finished;
		byte[] data = new byte[0];
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null) { }

		/// <summary>
		/// GET when postData is null, else POST of postData; headers are sent with the request
		/// (Host and Content-Length are the client's own).
		/// </summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			requestUrl = url;
			Dictionary<string, string> sent = headers != null ? new Dictionary<string, string>(headers) : null;
			Task.Run(() => Fetch(url, postData, sent));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public string url { get { return requestUrl; } }
		public bool isDone { get { return finished; } }
		public float progress { get { return finished ? 1f : 0f; } }
		public override bool keepWaiting { get { return !finished; } }

		/// <summary>
		/// Null on success; "404 Not Found" and the like for an HTTP error status (the body is still
		/// in text/bytes); the failure's message when nothing came back.
		/// </summary>
		public string error { get { return finished ? errorText : null; } }
		public byte[] bytes { get { return finished ? data : new byte[0]; } }
		public int bytesDownloaded { get { return finished ? data.Length : 0; } }
		public string text { get { return finished ? new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') : ""; } }
		public AssetBundle assetBundle { get { return finished && errorText == null ? bundle ?? (bundle = new AssetBundle(Path.GetFileName(new Uri(requestUrl).LocalPath))) : null; } }

		/// <summary>
		/// Header names in upper case, as Unity gives them; the status line is under "NULL" (as on
		/// Android) and "STATUS".
		/// </summary>
		public Dictionary<string, string> responseHeaders { get { return finished ? headers : new Dictionary<string, string>(); } }

		public void Dispose()
		{
			if (!finished)
				cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					data = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				{
					errorText = "Unsupported URL: " + url;
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
				{
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
					}
					if (requestHeaders != null)
					{
						foreach (KeyValuePair<string, string> header in requestHeaders)
							AddHeader(request, header.Key, header.Value);
					}
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
					{
						data = await response.Content.ReadAsByteArrayAsync();
						Dictionary<string, string> received = new Dictionary<string, string>();
						string status = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
						received["NULL"] = status;
						received["STATUS"] = status;
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
							received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
							received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						headers = received;
						if ((int)response.StatusCode >= 400)
							errorText = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
					}
				}
			}
			catch (Exception e)
			{
				errorText = e.Message;
			}
			finally
			{
				finished = true;
			}
		}

		static void AddHeader(HttpRequestMessage request, string name, string value)
		{
			if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
				return;
			if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
			{
				if (request.Content != null)
					request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
				return;
			}
			if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
				request.Content.Headers.TryAddWithoutValidation(name, value);
		}
	}
}
