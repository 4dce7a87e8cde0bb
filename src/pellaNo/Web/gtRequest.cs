using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using pellaNo.Manager;
using pellaNo.Utilities;

/// File: gtRequest.cs
/// Summary: Builds an HTTP request. Defaults to standard request headers. Call CallOnComplete.Invoke(response) when request completes.
//           Sends the request and wait on WWW client to complete. If fail, overrides headers with a single part of Status with the underlying error returned by the WWW Client.
///          Invoked after a request is completed.
///
namespace pellaNo.Web
{
    /// <summary>
    /// Class for an http request
    /// </summary>
    public class gtRequest : MonoBehaviour
    {
        /// <summary>
        /// Defines the delegate for the call backs for the request completion
        /// </summary>
        /// <param name="response"></param>
        public delegate void CompletionCallback(gtResponse response);

        /// <summary>
        /// Defines the delegate for the call back when the request receives data
        /// </summary>
        /// <param name="requestInProgress"></param>
        public delegate void ProgressCallback(gtRequest requestInProgress);

        #region Constants
        private const string VersionString = " HTTP/1.0";
        #endregion //Constants

        #region static
        /// <summary>
        /// Instantiates a new game object with a request component attached.
        /// </summary>
        /// <param name="objectName">Name of object</param>
        /// <returns>gtRequest</returns>
        public static gtRequest GetRequestGameObject(string objectName)
        {
            // The new object carries its own gtRequest component, so GetComponent here returns
            // that one instance; DontDestroyOnLoad keeps the request alive across scene loads
            // while WWW is in flight.
            var newGO = new GameObject(objectName, typeof (gtRequest));
            GameObject.DontDestroyOnLoad(newGO);
            return newGO.GetComponent<gtRequest>();
        }
        #endregion //static


        #region variables
        private WWW request;
        private Dictionary<string, string> headers;
        public CompletionCallback CallOnComplete;
        public ProgressCallback CallOnProgress;
        private float timeOut;
        private string md5;


        private string bodyData;
        private byte[] byteData;
        private string host;
        private string resource;
        private bool useDefaultHeaders = true;
        private bool useDefaultUrl;

        public string BodyData
        {
            get { return bodyData; }
            set { bodyData = SetBodyData(value); }
        }

        public byte[] ByteData
        {
            get { return byteData; }
            set { byteData = value; }
        }

        public float Timeout
        {
            get { return timeOut; }
            set { timeOut = value; }
        }

        public string MD5
        {
            get { return md5; }
            set { md5 = value; }
        }

        public bool UseDefaultHeaders
        {
            get { return useDefaultHeaders; }
            set { useDefaultHeaders = value; }
        }

        public bool UseDefaultUrl
        {
            get { return useDefaultUrl; }
            set { useDefaultUrl = value; }
        }


        public enum RequestMethod { Get, Post };
        private RequestMethod reqMethod;

        public RequestMethod Method
        {
            get { return reqMethod; }
            set { reqMethod = value; }
        }

        public WWW WWWRequest
        {
            get { return this.request; }
        }
  
        private float launchTime;
        private float lastBytesDownloaded;


        #endregion
        /// <summary>
        /// Initializes a new gtRequest object
        /// </summary>
        /// <param name="timeOut">float timeOut seconds to wait for completion</param>
        /// <param name="UseDefaultUrl">bool use default params for Url (Environment.HostServer:Environment.ServiceName[:port]</param>
        /// <param name="useDefaultHeaders">bool use default params for headers</param>
        public void Init(float timeOut = -1, bool useDefaultUrl = true, bool useDefaultHeaders = true)
        {
            // When the network manager is missing, Init returns before headers is allocated, so
            // any later AddHeader or Send on this request throws on the null dictionary.
            gtNetworkManager gtnetwork = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (gtnetwork == null)
            {
                gtLogger.LogError("gtNetworkManager was null! Abort gtRequest!");
                return;
            }
            //Allocate headers for the request
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }

          

            //Initialize timeout.
            if (timeOut == -1)
                this.timeOut = gtnetwork.normalRequestTimeout;
            else
                this.timeOut = timeOut;

            // Progress is compared against this value, so resetting it to 0 makes the first
            // nonzero progress of a reused request fire CallOnProgress.
            lastBytesDownloaded = 0;

            this.useDefaultHeaders = useDefaultHeaders;
            this.useDefaultUrl = useDefaultUrl;

            //setup host path, and resource path
            if (gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Debug)
            {
                // A build type other than Debug, Release or Distribution leaves host and resource
                // as they were, which may be null, and DoChecks then rejects the send with
                // MalformedUrl.
                this.host = gtnetwork.debugServer.hostServer;
                this.resource = gtnetwork.debugServer.gamePath;
            }
            else if (gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Release ||
                gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Distribution)
            {
                this.host = gtnetwork.liveServer.hostServer;
                this.resource = gtnetwork.liveServer.gamePath;
            }
            // Callbacks are cleared on every Init, so they must be assigned after Init and before
            // Send, or DoChecks fails with BadOperation.
            CallOnComplete = null;
            CallOnProgress = null;
        }
        #region unity
        public void OnDestroy()
        {
            // Stopping the coroutine first keeps WaitForRequest from touching a disposed WWW on a
            // later frame.
            StopAllCoroutines();
            if(this.request != null)
            {
                this.request.Dispose();
            }
            Destroy(gameObject);
        }
        #endregion //unity
        //__________________________________________________________________________________________
        //
        //                                    gtHttpRequest::AddHeader
        //__________________________________________________________________________________________
        //
        public void AddHeader(string name, string val)
        {
            // Headers go into a Dictionary through Add, so adding a name that is already present,
            // including one of the default headers AttachHeaders writes, throws ArgumentException.
            SendHeader(name, val);
        }

        public string GetUrl()
        {
            return this.host + this.resource;
        }
        
     
        public gtErrorCode SetEndpoint(string endpoint)
        {
            gtNetworkManager gtnetwork = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();          
            if (gtnetwork == null)
            {
                return gtErrorCode.BadData;
            }
            return SetUrl(gtnetwork.HostPath + endpoint);
        }

        public gtErrorCode SetUrl(string url)
        {
            url = url.Trim();

            string schemeName;
            if (url.Contains("http://"))
            {
                url = url.Substring(7);
                schemeName = "http://";
            }
            else if (url.Contains("https://"))
            {
                url = url.Substring(8);
                schemeName = "https://";
            }
            else
            {
                gtLogger.LogError("web", "Url {0} is malformed.", url);
                return gtErrorCode.MalformedUrl;
            }

            int pos = url.IndexOf('/');

            if (pos < 0)
            {
                this.host = schemeName + url;
                this.resource = string.Empty;
            }
            else
            {
                this.host = schemeName + url.Substring(0, pos);
                this.resource = url.Substring(pos);
            }
            return gtErrorCode.Success;
        }

        public gtErrorCode AppendUrl(string url)
        {
            if (!this.useDefaultUrl)
            {
                gtLogger.LogError("web", "Cannot append to a non-deafult Url.\n{0}", url);
                return gtErrorCode.MalformedUrl;
            }

            url = url.Trim();

            // Adds to the resource Init set, so "v1/login" after the game path "/game" becomes
            // "/game/v1/login".
            this.resource += "/" + url;
            return gtErrorCode.Success;
        }

        public gtErrorCode Send(string salt = "")
        {
            gtErrorCode err = DoChecks();
            if (err != gtErrorCode.Success)
            {
                return err;
            }
            // The empty-body POST is given a placeholder before AttachHeaders so that
            // Content-Length and the MD5 both cover the same body that is sent.
            if (this.reqMethod == RequestMethod.Post && string.IsNullOrEmpty(this.BodyData))
            {
                //CAWS requires post data
                this.BodyData = "post";
            }
            AttachHeaders(salt);
            if (this.reqMethod == RequestMethod.Get)
            {

                request = new WWW(GetUrl(), null, this.headers);

            }
            //Post request.
            else if (this.reqMethod == RequestMethod.Post)
            {
                // The body is encoded as UTF-8, matching the byte count sent as Content-Length.
                byte[] postBytes = Encoding.UTF8.GetBytes(this.BodyData);

                request = new WWW(GetUrl(), postBytes, this.headers);
            }
            else
            {
                gtLogger.LogError("web", "Incorrect or no network method set\n{0}", GetUrl());
                return gtErrorCode.BadOperation;
            }

            // launchTime uses unscaled time, as do WaitForRequest and CompleteRequest, so the
            // timeout and the reported duration do not depend on timeScale.
            launchTime = Time.unscaledTime;
            StartCoroutine(WaitForRequest());

            return gtErrorCode.Success;
        }

        public gtErrorCode SendBinaryFile(string salt = "")
        {
            gtErrorCode err = DoChecks();
            if (err != gtErrorCode.Success)
            {
                return err;
            }
            // A binary upload needs bytes and a POST; both checks come after DoChecks, so a
            // disabled network destroys the component before these run.
            if (this.ByteData == null || this.ByteData.Length == 0)
            {
                return gtErrorCode.BadData;
            }
            if (this.reqMethod == RequestMethod.Get)
            {
                return gtErrorCode.BadOperation;
            }
            //masseage request before sending
            AttachHeaders(salt);

            //overwrite content type
            SendHeader("Content-Type", "image/jpeg");
            request = new WWW(GetUrl(), byteData, this.headers);

            launchTime = Time.unscaledTime;
            StartCoroutine(WaitForRequest());

            return gtErrorCode.Success;
        }

        //On completion, outputs results of request, invokes provided callback.
        private void CompleteRequest(Dictionary<string, string> headers, string errorMessage)
        {
            // The response takes the WWW before the field is cleared, and from then on the WWW
            // lives as long as the response holds it.
            CallOnComplete(new gtResponse(request, headers, errorMessage, Time.unscaledTime - launchTime));
            request = null;
        }

        //Waits on completion of the WWW REquest.
        private IEnumerator WaitForRequest()
        {
            //Wait until timeout or isDone is true
            while (!request.isDone)
            {

                //If greater than time out then create an bad request response with no body.
                if ((Time.unscaledTime - launchTime) > timeOut)
                {
                    // A timeout produces a synthetic 408 status line but no "NULL" header, so
                    // gtResponse leaves StatusCode at 0 for it.
                    string errorMessage = "HTTP/1.1 408 BAD";
                    gtLogger.LogWarning("web", "Warning: gtRequest timed out");
                    Dictionary<string, string> fakeHeaders = new Dictionary<string, string>();
                    fakeHeaders.Add("STATUS", errorMessage);
                    CompleteRequest(fakeHeaders, errorMessage);
                    // Destroy(this) removes only the component, not the GameObject made by
                    // GetRequestGameObject.
                    Destroy(this);
                    yield break;
                }

                if (request.progress > this.lastBytesDownloaded)
                {
                    this.lastBytesDownloaded = request.progress;
                    if(CallOnProgress != null)
                    {
                        CallOnProgress(this);
                    }
                }

                yield return null; //Otherwise suspend till next frame
            }

            //On complete, build gtResponse object, executet callback.
            if (request != null && request.isDone)
            {
                //CAWS gives nice error message.
                if (!string.IsNullOrEmpty(request.text) && !string.IsNullOrEmpty(request.error))
                {
                    // The body is parsed for the server's error object only when both text and
                    // error are present; a non-object body makes Deserialize yield null and falls
                    // through to the plain error log.
                    Dictionary<string, object> requestData = MiniJSON.Json.Deserialize(request.text) as Dictionary<string, object>;
                    if (requestData != null && requestData.ContainsKey("error"))
                    {
                        Dictionary<string, object> errorData = requestData["error"] as Dictionary<string, object> ?? new Dictionary<string, object>();

                        string codeMessage = getErrorDataString("http_code_msg", errorData);
                        string reason = getErrorDataString("reason", errorData);
                        string vReason = getErrorDataString("reason_verbose", errorData);
                        // An error object lacking error_code is reported with code 0.
                        int errorCode = errorData.ContainsKey("error_code") ? Convert.ToInt32(errorData["error_code"]) : 0;

                        string message = "Message URL: " + request.url + "\nFailure Code: " + codeMessage +
                                         "\nFailure Reason: " + reason + "\n";
                        if (!string.IsNullOrEmpty(vReason))
                        {
                            message += "Additional details: " + vReason + "\n";
                        }
                        message += "Error Code: " + errorCode;

                        gtLogger.LogError("web", "ERROR: gtResponse failure\n{0}", message);
                    }
                    else // webpatch rolled back, not sure what the heck the server sends when service is down...
                    {
                        gtLogger.LogError("web", "Error getting web build folder: {0}", request.error);
                    }
                }

                //Raw data with headers in cookies.
                CompleteRequest(request.responseHeaders, request.error);
            }
            else
            {
                gtLogger.LogError("web", "ERROR: gtRequest ERROR. Something really bad happened.\n{0}", this.GetUrl());
            }
            Destroy(this);
        }

        private string getErrorDataString(string key, Dictionary<string, object> dict)
        {
            // A value present but not a string makes this cast throw InvalidCastException.
            return dict.ContainsKey(key) ? (string)dict[key] : null;
        }


        #region HttpHelpers
        private gtErrorCode DoChecks()
        {
            //We might want to disable networking before making requests...
            if (gtGameManager.Instance.disableNetwork)
            {
                gtLogger.LogWarning("web", "Network layer is disabled.");
                // Only this early-return path destroys the component; the other failed checks
                // leave it for the caller to retry or remove.
                Destroy(this);
                return gtErrorCode.BadOperation;
            }

            //We cannot make request without a URL.
            if (string.IsNullOrEmpty(this.host))
            {
                gtLogger.LogError("web", "No or bad URL");
                return gtErrorCode.MalformedUrl;
            }

            //We cannot do anything with the result without a call back
            if (CallOnComplete == null)
            {
                gtLogger.LogError("web", "No callback function set for this request! Set a callback before calling Execute\n{0}", GetUrl());
                return gtErrorCode.BadOperation;
            }
            return gtErrorCode.Success;
        }

        private void AttachHeaders(string salt)
        {
            if (this.UseDefaultHeaders == true)
            {
                //Header additions. For identification and analytics.
                SendHeader("x-blammoapp-name", gtApplication.GetAppName());
                SendHeader("x-blammoapp-version", gtApplication.GetAppVersion());
                SendHeader("x-blammoapp-deviceid", gtDevice.DeviceGUID);
                SendHeader("x-blammoapp-buildtype", gtHelpers.GetBuildType());
                SendHeader("x-blammoapp-os", gtHelpers.GetPlatform());
                SendHeader("x-blammoapp-region", gtDevice.GetDeviceLanguageCode());
                SendHeader("x-blammoapp-language", gtDevice.GetDeviceLanguageCode());
                SendHeader("x-blammoapp-bundle", gtApplication.GetBundleId());
                // With no stored ab_group, GetInt yields 0, so "0" is sent.
                SendHeader("x-blammoapp-grp", Convert.ToString(PlayerPrefs.GetInt("ab_group")));
                SendHeader("x-blammoapp-screentype", gtScreen.Use2xAssets() ? "2x" : "1x");
                SendHeader("x-blammoapp-model", SystemInfo.deviceModel);
                VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
                if (vt != null)
                {
                    var firstInstallVersion = vt.GetString("install_version");
                    if (string.IsNullOrEmpty(firstInstallVersion))
                    {
                        firstInstallVersion = PlayerPrefs.GetString("install_version");
                    }
                    if (!string.IsNullOrEmpty(firstInstallVersion))
                    {
                        SendHeader("x-blammoapp-firstinstall", firstInstallVersion);
                    }
                }
                //The salt should be the last thing appended to the header
                //We calculate the MD5 from the headers. We sent it as part of the request to ensure that the request doesn't change state.
                //should help mitigate replay attacks.
                calcRequestHash(GetUrl(), salt);
                SendHeader("x-blammoapp-md5", md5);
                //Some more annoying things the www client forces us to do. You never know when something will be blocked as a security hazard
                SendHeader("Host", GetHostHeader());
                SendHeader("Connection", "close");
                if (this.bodyData == null && byteData != null)
                {
                    // Only the byte path uses the array length; an empty bodyData counts as 0 and
                    // skips this branch only when bodyData is null.
                    SendHeader("Content-Length", byteData.Length);
                }
                else
                {
                    SendHeader("Content-Length", this.bodyData != null ? Encoding.UTF8.GetByteCount(this.bodyData) : 0);
                }
                SendHeader("User-Agent", "SolbetixHttp - " + gtApplication.GetAppName() + " - " + gtApplication.GetAppVersion());
            }
        }

        private void calcRequestHash(string url, string salt)
        {

            List<string> keys = new List<string>();
            foreach (var hk in headers)
            {
                keys.Add(hk.Key);
            }
            // Keys are sorted with the default culture-aware comparer so the concatenated
            // name/value string has a fixed order regardless of dictionary order.
            keys.Sort();
            string hashBuilder = string.Empty;
            foreach (var k in keys)
            {
                hashBuilder += k + headers[k];
            }

            string body = (BodyData != null) ? BodyData : string.Empty;
            string methodsString = this.reqMethod == RequestMethod.Get ? "GET" : "POST";
            // Hash input is resource, then method, salt, body and sorted headers; for "/x", GET,
            // salt "s", no body and headers {a:1} it is "/xGETsa1".
            string request = resource + methodsString + salt + body + hashBuilder;

            md5 = gtMd5.GetHash(request);
        }

        /// <summary>
        /// Adds custom header to request.
        /// </summary>
        /// <param name="name">string header name</param>
        /// <param name="value">double value</param>
        /// <returns>gtHttpError</returns>
        private gtErrorCode SendHeader(string name, double value)
        {
            return SendHeader(name, Convert.ToString(value));
        }

        /// <summary>
        /// Adds custom header to request
        /// </summary>
        /// <param name="name">string header name</param>
        /// <param name="value">int value</param>
        /// <returns>gtHttpError</returns>
        private gtErrorCode SendHeader(string name, int value)
        {
            return SendHeader(name, Convert.ToString(value));
        }

        /// <summary>
        /// Adds custom header to request.
        /// </summary>
        /// <param name="name">string header name</param>
        /// <param name="value">string value</param>
        /// <returns>gtHttpError</returns>
        private gtErrorCode SendHeader(string name, string value)
        {
            gtErrorCode err = gtErrorCode.Success;
            // Null names or values are ignored with a log and still return Success; empty ones
            // return BadOperation without logging.
            if(name != null && value != null)
            {
                if (name.Length == 0)
                {
                    return gtErrorCode.BadOperation;
                }
                if (value.Length == 0)
                {
                    return gtErrorCode.BadOperation;
                }
                this.headers.Add(name, value);
            }
            else
            {
                gtLogger.Log("web", "Ignoring bad header.");
            }
            return err;
        }


        /// <summary>
        /// Sets the body data. Used as POST request body
        /// </summary>
        /// <param name="data">raw request data. i.e. "param1=data1&paramm2=data2"</param>
        /// <returns>string Body Data</returns>
        private string SetBodyData(string data)
        {
            // Null is stored as an empty string, which Send treats like no body and replaces with
            // "post" for POST.
            this.bodyData = data == null ? string.Empty : data;
            return this.bodyData;
        }


        private string GetHostHeader()
        {
            if (this.host.Contains("http://"))
            {
                return this.host.Substring("http://".Length);
            }
            else if (this.host.Contains("https://"))
            {
                return this.host.Substring("https://".Length);
            }
            else
            {
                return this.host;
            }
        }

        #endregion
    }
}
