using System;
using System.Collections.Generic;
using UnityEngine;

///File: gtResponse.cs
///Summary: Wraps the WWW class in a get only interface, preventing devs from using it incorrect. Also provide helpers
///         to process the data like JSON data.
namespace pellaNo.Web
{
    /// <summary>
    /// Represents a response from an http request
    /// </summary>
    public class gtResponse
    {
        private Dictionary<string, string> responseHeaders;
        private Dictionary<int, string> statusMessage;
        private int statusCode;
        private float requestTime;
        private int bodySize;

        private WWW completeRequest;

        //Constructor.
        public gtResponse(WWW completeRequest, Dictionary<string, string> newHeaders, string new_status, float requestTime)
        {
            this.requestTime = requestTime;
            this.completeRequest = completeRequest;
            bodySize = (completeRequest != null && completeRequest.isDone) ? completeRequest.bytesDownloaded : 0;
            //copy headers.
            responseHeaders = newHeaders;
            //generate status dictionary            
            string new_statusNoCookies;
            //copy status line.
            new_statusNoCookies = new_status;
            //initialize map.
            buildStatusDic();
            //loop through headers to get status.
            if (responseHeaders != null && responseHeaders.ContainsKey("NULL"))
            {
                // Status comes from the header under the literal key "NULL"; "HTTP/1.1 200 OK"
                // splits on spaces into a second token of 200.
                new_statusNoCookies = responseHeaders["NULL"];   //Careful there is a space here.
                gtLogger.Log("web", "Android Status Code is: {0}", new_statusNoCookies);
                string[] toks = new_statusNoCookies.Split(' ');
                try
                {
                    //Convert string to int and makesure there is no trailing new lines or r.
                    statusCode = Convert.ToInt32(toks[1]);
                }
                catch (OverflowException)
                {
                    // The warnings print toks[0], the protocol token, not the value that failed to
                    // parse.
                    gtLogger.LogWarning("web", "{0} is outside the range of the Int32 type.", toks[0]);
                }
                catch (FormatException)
                {
                    gtLogger.LogWarning("web", "The {0} value '{1}' is not in a recognizable format.", toks[0].GetType().Name, toks[0]);
                }
            }
        }

        /// <summary>
        /// Gets the response header collection.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders
        {
            get { return responseHeaders; }
        }

        /// <summary>
        /// Gets the status code of the response
        /// </summary>
        public int StatusCode
        {
            get { return statusCode; }
        }

        /// <summary>
        /// Gets the time it took for a request to complete
        /// </summary>
        public float RequestTime
        {
            get { return requestTime; }
        }

        /// <summary>
        /// Gets the size of this response body
        /// </summary>
        public int BodySize
        {
            get { return bodySize; }
        }

        /// <summary>
        /// Gets the response data as an array of unsigned bytes. typically used for binary resource files.
        /// </summary>
        public byte[] ResponseBytes
        {
            get { return GetBinaryData(); }
        }

        /// <summary>
        /// Gets the response body
        /// </summary>
        public string ResponseString
        {
            get { return BodyAsString(); }
        }

        /// <summary>
        /// Gets the WWW request associated with this gtResponse.
        /// </summary>
        public WWW WWWRequest
        {
            get { return this.completeRequest; }
        }

        /// <summary>
        /// Lets go of the associated WWW request
        /// </summary>
        ~gtResponse()
        {
            // The finalizer runs on the garbage collector thread, where Unity objects must not be
            // touched, so the WWW is let go and its own finalizer frees it, not disposed here.
            if (this.completeRequest != null)
            {
                this.completeRequest = null;
            }
        }

        /// <summary>
        /// gets string associated with this HTTP Status code
        /// </summary>
        /// <returns></returns>
        public string GetStatusString()
        {
            // Unlisted codes and codes mapped to an empty message both give "Unknown Status Code"
            // with the number.
            return !statusMessage.ContainsKey(this.statusCode) || 
                    (statusMessage.ContainsKey(this.statusCode) && string.IsNullOrEmpty(statusMessage[this.statusCode])) ? 
                            string.Format("Unknown Status Code {0}", this.statusCode) : 
                            statusMessage[this.statusCode];
        }


        /// <summary>
        /// Append contents of headers into a single string.
        /// </summary>
        /// <returns></returns>
        public string headersToString()
        {
            string RetVal = "HEADERS START:\n";
            if (responseHeaders != null)
            {
                RetVal += "HEADER COUNT: = " + Convert.ToString(responseHeaders.Count);
                foreach (var h in responseHeaders)
                {
                    if (!string.IsNullOrEmpty(h.Key))
                    {
                        RetVal += "\n" + h.Key;
                    }
                    else
                    {
                        RetVal += "\nNULL-KEY";
                    }
                    if (!string.IsNullOrEmpty(h.Value))
                    {
                        RetVal += " => " + h.Value;
                    }
                    else
                    {
                        RetVal += " =>  NULL-VALUE";
                    }
                }
                RetVal += "\nEND OF HEADERS";
            }
            else
            {
                RetVal += " NO HEADERS OR NULL HEADERS";
            }
            return RetVal;
        }

        /// <summary>
        /// Gets the body contents of the response as a string
        /// </summary>
        /// <returns>String</returns>
        private string BodyAsString()
        {
            return (this.completeRequest != null && this.completeRequest.isDone && !string.IsNullOrEmpty(this.completeRequest.text)) ? this.completeRequest.text : string.Empty;
        }

        /// <summary>
        /// Gets the body contents of the response as an array of unsigned bytes
        /// </summary>
        /// <returns>byte[]</returns>
        private byte[] GetBinaryData()
        {
            // Null, not an empty array, signals that no bytes arrived or the request is not
            // finished.
            return (this.completeRequest != null && this.completeRequest.isDone && this.completeRequest.bytesDownloaded > 0) ?
                this.completeRequest.bytes : null;
        }

        //Build map of http status codes mapped to string messages. Each status code is typically a 3 number code. If you start sending android status messages for some reason
        //add them here.
        private void buildStatusDic()
        {
            statusMessage = new Dictionary<int, string>();
            // Code 0 is what StatusCode stays at when no status header was parsed, including
            // timeouts.
            statusMessage.Add(0, "Your WWW request was never sent. This might be due to no internet connection");
            statusMessage.Add(100, "Server sent contnue.");
            statusMessage.Add(200, "No error. Everything is OK");
            statusMessage.Add(400, "There was a problem with the request body.");
            statusMessage.Add(403, "The request failed a security check. This is typically a a bad hash or bad/missing headers. A bad/missing/mismatched salt can also cause this error.");
            statusMessage.Add(404, "Some required information was not found.");
            statusMessage.Add(405, "The function does not exist.");
            statusMessage.Add(408, "Your request timed out.");
            statusMessage.Add(500, "There was an internal server error.");
        }
    }
}
