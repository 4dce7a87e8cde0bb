using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo.Web;

/// <summary>
/// Asks the server which app versions are live and compares the running version with them.
/// The server answers {"live_version": "1.2.0", "min_version": "1.1.0"}: below min_version the
/// running version is Unsupported, below live_version OutOfDate, otherwise UpToDate. No answer,
/// or no live version in it, is NotFound.
/// </summary>
public class gtGameVersionCheck
{
    const string VersionCheckEndpoint = "/version_check";
    const string VersionCheckSalt = "SALT_VERSION_CHECK_PLACEHOLDER";

    public enum VersionStatus
    {
        /// <summary>The server knows no version for this app; the game goes on.</summary>
        NotFound,
        /// <summary>The running version is the live one.</summary>
        UpToDate,
        /// <summary>A newer version is live; this one still works.</summary>
        OutOfDate,
        /// <summary>This version may no longer be played.</summary>
        Unsupported
    }

    /// <summary>
    /// Gets the live version and the running version's status.
    /// </summary>
    public delegate void VersionCheckCallback(string currentVersion, VersionStatus status);

    /// <summary>
    /// Checks appVersion against the server; callback gets the live version and the status, always
    /// on a later frame (the load sequence marks the check as running after this returns).
    /// </summary>
    public void Check(string appVersion, VersionCheckCallback callback)
    {
        gtNetworkManager network = gtNetworkManager.Instance;
        if (network == null)
        {
            gtLogger.LogError("network", "Version check needs a network manager.");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("VersionCheckRequest");
        request.Init();
        request.Method = gtRequest.RequestMethod.Get;
        gtErrorCode err = request.SetEndpoint(VersionCheckEndpoint);
        if (err == gtErrorCode.Success)
        {
            request.CallOnComplete = delegate(gtResponse response)
            {
                OnCheckComplete(response, appVersion, callback);
            };
            err = request.Send(VersionCheckSalt);
        }

        if (err != gtErrorCode.Success)
        {
            gtLogger.LogError("network", err, "Version check could not be sent to {0}", network.HostPath);
            UnityEngine.Object.Destroy(request.gameObject);
            network.StartCoroutine(AnswerNotFound(callback));
        }
    }

    void OnCheckComplete(gtResponse response, string appVersion, VersionCheckCallback callback)
    {
        Dictionary<string, object> answer = response.StatusCode == 200 ? MiniJSON.Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
        string liveVersion = answer != null && answer.ContainsKey("live_version") ? Convert.ToString(answer["live_version"]) : string.Empty;
        string minVersion = answer != null && answer.ContainsKey("min_version") ? Convert.ToString(answer["min_version"]) : string.Empty;

        VersionStatus status;
        if (string.IsNullOrEmpty(liveVersion))
        {
            status = VersionStatus.NotFound;
        }
        else if (!string.IsNullOrEmpty(minVersion) && CompareVersions(appVersion, minVersion) < 0)
        {
            status = VersionStatus.Unsupported;
        }
        else if (CompareVersions(appVersion, liveVersion) < 0)
        {
            status = VersionStatus.OutOfDate;
        }
        else
        {
            status = VersionStatus.UpToDate;
        }

        if (callback != null)
        {
            callback(liveVersion, status);
        }
    }

    static IEnumerator AnswerNotFound(VersionCheckCallback callback)
    {
        yield return null;
        if (callback != null)
        {
            callback(string.Empty, VersionStatus.NotFound);
        }
    }

    /// <summary>
    /// Compares dotted versions part by part, numerically where both parts are numbers ("1.10" is
    /// after "1.9"); a missing part counts as 0.
    /// </summary>
    static int CompareVersions(string a, string b)
    {
        string[] partsA = (a ?? string.Empty).Split('.');
        string[] partsB = (b ?? string.Empty).Split('.');
        for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); ++i)
        {
            string partA = i < partsA.Length ? partsA[i].Trim() : "0";
            string partB = i < partsB.Length ? partsB[i].Trim() : "0";
            int numberA, numberB;
            int result = int.TryParse(partA, out numberA) && int.TryParse(partB, out numberB) ? numberA.CompareTo(numberB) : string.CompareOrdinal(partA, partB);
            if (result != 0)
            {
                return result;
            }
        }

        return 0;
    }
}
