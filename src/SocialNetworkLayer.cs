/*
 * Sends the game's social feed requests and turns the server's JSON replies into SocialPostData
 * objects. The requests are making a post, liking a post and fetching a page of the global feed. A
 * post goes out in one of two ways: its JSON is base64-packed into the URL with optional image
 * bytes as the body, or it goes as a JSON body followed by an upload of the image file to S3.
 * Every request registers a completion handler that clears the logs, checks for status 200, parses
 * the reply with MiniJSON and passes the result to a per-call action or to the public
 * OnGetGlobalFeed and OnLikePost delegates. Feed and like replies are parsed by ProcessPostsJson
 * and ProcessFeedPostData. Post-creation replies are parsed by ProcessPostJson and
 * ProcessPostData, which take the author and time from the local player and clock.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.Web;
using pellaNo;
using System.Collections.Generic;
using System.Text;
using System;

using MiniJSON;

using pellaNo.torveLio;

/// <summary>
/// Holds no per-request fields: each call gets its own request from gtRequest.GetRequestGameObject
/// and binds its own completion handler, so several requests can be in flight at once and finish
/// independently.
/// </summary>
public class SocialNetworkLayer : MonoBehaviour {

    public delegate void HandleFeed( List<SocialPostData> posts );
    public delegate void HandlePost( SocialPostData post );

    /// <summary>
    /// Called with null when the feed kill switch is on, when the request fails or when the reply
    /// cannot be parsed. On success it gets a list, which may be empty if no entry survived
    /// validation.
    /// </summary>
    public HandleFeed OnGetGlobalFeed;
    /// <summary>
    /// Called only when a like reply parses to at least one non-null post, and then only with the
    /// first one; on failure it is not called at all.
    /// </summary>
    public HandlePost OnLikePost;

    /// <summary>
    /// Thirty days expressed in seconds, used whenever no remote override can be read.
    /// </summary>
    private const uint DefaultServerPostTTL = (uint)(gtTime.SECONDS_IN_DAY * 30);

    /// <summary>
    /// Read fresh on every access, so requests use whichever player is current at call time; this
    /// needs GameManager.Instance and its Player component to exist.
    /// </summary>
    private string playerId { get { return GameManager.Instance.GetGtComponent<Player>().PlayerId; } }

    /// <summary>
    /// Each request kind passes its own constant to Send or SendBinaryFile; both MakePost variants
    /// share SaltPost.
    /// </summary>
    private const string SaltLike = "SALT_LIKE_PLACEHOLDER";
    private const string SaltPost = "SALT_POST_PLACEHOLDER";
    private const string SaltFeedGlobal = "SALT_FEED_GLOBAL_PLACEHOLDER";

    /// <summary>
    /// Prefers the remote constant "server_feed_post_ttl" when the network manager and its remote
    /// constant manager are both present; otherwise it falls back to the thirty-day default. It is
    /// re-read for every post, so a changed remote value applies to the next post.
    /// </summary>
    public static uint ServerPostTTL
    {
        get
        {
            gtNetworkManager nm = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();
            if(nm != null && nm.RemoteConstantManager != null)
            {
                return nm.RemoteConstantManager.Get<uint>("server_feed_post_ttl", DefaultServerPostTTL);
            }

            return DefaultServerPostTTL;
        }
    }

    /// <summary>
    /// Creates a new GameObject with this component added; each call yields a separate instance,
    /// and each instance runs Awake.
    /// </summary>
    public static SocialNetworkLayer GetNetworkLayerGameObject()
    {
        GameObject go = new GameObject("SocialNetworkLayer", typeof(SocialNetworkLayer));
        return go.GetComponent<SocialNetworkLayer>();
    }

    /// <summary>
    /// Registers the console commands "socfeed" and "socpost" under the "socnet" group.
    /// </summary>
    public void Awake()
    {
        torveLioConsole.AddCommand("socfeed", "socnet", "Get social network feed", Command_GetFeed);
        torveLioConsole.AddCommand("socpost", "socnet", "Make social network feed post", Command_PostPost);
    }

    /// <summary>
    /// The post description travels inside the URL path: postObj is serialized to JSON, converted
    /// to UTF-8, base64-encoded and appended after the recipient, giving
    /// "/feed_post_nb64/&lt;recipientId&gt;/&lt;base64&gt;". The image bytes, if any, form the
    /// body. A null postData logs an error and returns without ever calling makePostComplete.
    /// </summary>
    public void MakePost(string recipientId, SocialPostData postData, byte[] imageData, System.Action<SocialPostData> makePostComplete)
    {
        if(postData == null)
        {
            gtLogger.LogError("socnet", "MakePost() called with null postData");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("MakePostRequest");

        Dictionary<string, object> feedData = new Dictionary<string, object>();
        feedData["post_text"] = postData.PostText;
        feedData["life_time"] = postData.LifeTime;
        feedData["gig_id"] = postData.GigId;
        feedData["is_project"] = postData.IsProjectItem;
        feedData["project_stars"] = postData.ProjectStars;

        // video_id is added only when the post carries video data; the server receives no video
        // key otherwise.
        if (null != postData.VideoData)
        {
            feedData["video_id"] = postData.VideoData.VideoId;
        }

        Dictionary<string, object> postObj = new Dictionary<string, object>();
        // Image presence decides two things: the category ("selfie" or "generic") and whether the
        // request is sent as a binary file or as a plain request.
        bool hasImageData = imageData != null;
        postObj["post_type"]    = (int)postData.PostType;
        postObj["poster_id"]    = playerId;
        postObj["category"]     = hasImageData ? "selfie" : "generic";
        postObj["ttl"]          = ServerPostTTL;
        postObj["feedData"]     = feedData;

        string base64EncodedData = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(Json.Serialize(postObj)));
        string endpoint = string.Format("/feed_post_nb64/{0}/{1}", recipientId, base64EncodedData);

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.ByteData = imageData;
        // The lambda captures this call's makePostComplete, so each request reports back to its
        // own caller.
        request.CallOnComplete += (response) => { OnMakePostComplete(response, makePostComplete); };
        // SendBinaryFile refuses a request without bytes, so a post without an image is sent plain.
        if (hasImageData) request.SendBinaryFile( SaltPost ); else request.Send( SaltPost );
    }

    /// <summary>
    /// Two-step post: the JSON goes in the body to "/feed_post_url/&lt;recipientId&gt;", and the
    /// reply's upload_info names the S3 bucket and key to which the file at imagePath is then
    /// uploaded. Unlike MakePost, no video_id is sent.
    /// </summary>
    public void MakePost_AWSUpload(string recipientId, SocialPostData postData, string imagePath, System.Action<SocialPostData> makePostComplete)
    {
        if(postData == null)
        {
            gtLogger.LogError("socnet", "MakePost() called with null postData");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("MakePostRequest");

        Dictionary<string, object> feedData = new Dictionary<string, object>();
        feedData["post_text"] = postData.PostText;
        feedData["life_time"] = postData.LifeTime;
        feedData["gig_id"] = postData.GigId;
        feedData["is_project"] = postData.IsProjectItem;
        feedData["project_stars"] = postData.ProjectStars;

        Dictionary<string, object> postObj = new Dictionary<string, object>();
        bool hasImageData = imagePath != null;
        postObj["post_type"] = (int)postData.PostType;
        postObj["poster_id"] = playerId;
        postObj["category"] = hasImageData ? "selfie" : "generic";
        postObj["ttl"] = ServerPostTTL;
        postObj["feedData"] = feedData;

        string endpoint = string.Format("/feed_post_url/{0}", recipientId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.BodyData = Json.Serialize(postObj);
        // Both steps run on the same response: the S3 upload is started first, then the normal
        // completion handling reports the post to the caller.
        request.CallOnComplete += (response) => { UploadPostToAWS(response, imagePath); OnMakePostComplete(response, makePostComplete); };
        request.Send(SaltPost);
    }

    /// <summary>
    /// A timestamp of 0 adds no filter and fetches the newest page. For example, 1700 appends
    /// "&amp;after=1700" to the query. The returned request is null when the feed kill switch is
    /// on.
    /// </summary>
    public gtRequest GetGlobalFeedAfter(int numPosts, uint afterTimestamp = 0)
    {
        string afterFilter = afterTimestamp > 0 ? "&after=" + afterTimestamp : string.Empty;
        return GetGlobalFeed(numPosts, afterFilter);
    }

    /// <summary>
    /// Same as GetGlobalFeedAfter but with a "&amp;before=" filter; for example, 1700 gives
    /// "...?count=N&amp;before=1700".
    /// </summary>
    public gtRequest GetGlobalFeedBefore(int numPosts, uint beforeTimestamp = 0)
    {
        string beforeFilter = beforeTimestamp > 0 ? "&before=" + beforeTimestamp : string.Empty;
        return GetGlobalFeed(numPosts, beforeFilter);
    }

    /// <summary>
    /// Builds
    /// "/like/&lt;authorId&gt;/&lt;postId&gt;?liker=&lt;playerId&gt;&amp;fame=&lt;fame&gt;&amp;name=&lt;name&gt;",
    /// where only the name is URL-escaped. The reply is handled by OnLikePostComplete, which
    /// reports the updated post through OnLikePost.
    /// </summary>
    public void LikePost(SocialPostData post, double playerFame, string playerName)
    {
        if(post == null)
        {
            gtLogger.LogError("socnet", "LikePost() called with no post!");
            return;
        }
        gtRequest request = gtRequest.GetRequestGameObject("LikePostRequest");
        string endpoint = string.Format("/like/{0}/{1}?liker={2}&fame={3}&name={4}", 
                                        post.AuthorId, post.Id, playerId, playerFame, UnityEngine.WWW.EscapeURL(playerName));
        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += OnLikePostComplete;
        request.Send( SaltLike );
    }

    /// <summary>
    /// Runs only on a 200 reply that contains an object under upload_info with string values for
    /// bucket and key; each other case logs an error and skips the upload.
    /// </summary>
    private void UploadPostToAWS(gtResponse response, string imagePath)
    {
        if(response.StatusCode != 200)
        {
            gtLogger.LogError("Feed", string.Format("Received {0} status code from feed_post - {1}", response.StatusCode, response.GetStatusString()));
            return;
        }

        Dictionary<string, object> jsonReply = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
        if(jsonReply == null)
        {
            gtLogger.LogError("Feed", "Received null JSON!");
            return;
        }
        // A missing upload_info key, or a value that is not an object, becomes null and is logged.
        Dictionary<string, object> uploadInfo = jsonReply.ContainsKey("upload_info") ? jsonReply["upload_info"] as Dictionary<string, object> : null;
        if(uploadInfo == null)
        {
            gtLogger.LogError("Feed", "Upload Info JSON is null!");
            return;
        }

        // A value under bucket or key that is not a string becomes null through "as" and is caught
        // by the check below.
        string s3Bucket  = uploadInfo["bucket"]  as string;
        string s3Key     = uploadInfo["key"]     as string;
        if(s3Bucket == null || s3Key == null)
        {
            gtLogger.LogError("Feed", "Received invalid S3 Bucket or Key");
            return;
        }

        gtGameManager.Instance.GetGtComponent<AWSManager>().UploadFile(s3Bucket, s3Key, imagePath);
    }


    /// <summary>
    /// Console handler that fetches five posts with no time filter; the result reaches
    /// OnGetGlobalFeed, not the console.
    /// </summary>
    private string Command_GetFeed(string commandName, string[] args)
    {
        GetGlobalFeed(5, string.Empty);
        return "GetFeed sent!";
    }

    /// <summary>
    /// Console handler that posts a fixed-text PlayerPost with life time 400 to the player's own
    /// id, with no image and no completion callback.
    /// </summary>
    private string Command_PostPost(string commandName, string[] args)
    {
        SocialPostData post = new SocialPostData();
        post.PostType = SocialPostData.PostTypes.PlayerPost;
        post.PostText = "here is my post, it is awesome";
        post.LifeTime = 400;

        MakePost(playerId, post, null, null);
        return "MakePost sent!";
    }

    /// <summary>
    /// The caller's action is called in every case: with the parsed post on success, or with null
    /// on a non-200 status or an unparsable reply. The raw reply is logged last, after the logs are
    /// cleared.
    /// </summary>
    private void OnMakePostComplete(gtResponse response, System.Action<SocialPostData> makePostComplete)
    {
        //Always clean old information first.
        gtLogger.ClearLogs();

        SocialPostData post = null;
        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess("socnet", "MakePost succeeded!");

            post = ProcessPostJson(response.ResponseString);
        }
        else
        {
            gtLogger.LogError("socnet", "MakePost failed with status {0} {1}", response.StatusCode, response.GetStatusString());

        }
        if(makePostComplete != null)
        {
            makePostComplete(post);
        }

        gtLogger.Log("socnet", response.ResponseString);
    }

    private void OnLikePostComplete(gtResponse response)
    {
        //Always clean old information first.
        gtLogger.ClearLogs();

        // Like replies have the feed shape, so they are parsed with ProcessPostsJson; that can
        // return null, which the check below handles.
        List<SocialPostData> newPost = new List<SocialPostData>();

        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess("socnet", "Like Post succeeded!");

            newPost = ProcessPostsJson(response.ResponseString);

        }
        else
        {
            gtLogger.LogError("socnet", " Like Post failed with status {0} {1}", response.StatusCode, response.GetStatusString());

        }

        if(OnLikePost != null)
        {
            if(newPost != null && newPost.Count > 0 && newPost[0] != null)
            {
                OnLikePost(newPost[0]);
            }
        }


        gtLogger.Log("socnet", response.ResponseString);
    }


    /// <summary>
    /// When the "feed" kill switch is on, listeners get null right away, and the method returns
    /// null without sending anything. Example endpoint: 10 posts with "&amp;after=1700" gives
    /// "/feed_global/&lt;playerId&gt;?count=10&amp;after=1700".
    /// </summary>
    private gtRequest GetGlobalFeed(int numPosts, string timeFilter)
    {
        if(KillSwitchManager.IsKilled("feed"))
        {
            if(OnGetGlobalFeed != null)
            {
                OnGetGlobalFeed(null);
            }
            
            return null;
        }

        gtRequest request = gtRequest.GetRequestGameObject("GetGlobalFeedRequest");
        string endpoint = string.Format("/feed_global/{0}?count={1}{2}", playerId, numPosts, timeFilter);
        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += OnGetGlobalFeedComplete;
        request.Send( SaltFeedGlobal );
        return request;
    }

    /// <summary>
    /// posts stays null on a non-200 status or a parse failure; listeners can tell these cases
    /// apart from an empty page only by the null.
    /// </summary>
    private void OnGetGlobalFeedComplete(gtResponse response)
    {
        //Always clean old information first.
        gtLogger.ClearLogs();

        List<SocialPostData> posts = null;

        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess("socnet", "GetGlobalFeed succeeded!");

            posts = ProcessPostsJson(response.ResponseString);

        }
        else
        {
            gtLogger.LogError("socnet", "GetGlobalFeed failed with status {0} {1}", response.StatusCode, response.GetStatusString());

        }
        if(OnGetGlobalFeed != null)
        {
            OnGetGlobalFeed(posts);
        }

        gtLogger.Log("socnet", response.ResponseString);
    }



    /// <summary>
    /// Accepts the posts array either at the root or under result, as in {"posts":[...]} or
    /// {"result":{"posts":[...]}}. Entries rejected by ProcessFeedPostData are skipped without
    /// failing the whole list.
    /// </summary>
    private List<SocialPostData> ProcessPostsJson(string jsonString)
    {
        Dictionary<string, object> root = Json.Deserialize(jsonString) as Dictionary<string, object>;
        if( root == null)
        {
            gtLogger.LogError("socnet", "Failed to parse feed json: {0}", jsonString);
            return null;
        }

        List<object> jsonPosts = null;
		if(!root.ContainsKey("posts")){
            if(root.ContainsKey("result")){
                Dictionary<string, object> dResult = root["result"] as Dictionary<string, object>;
                if(dResult==null || !dResult.ContainsKey("posts")){
                    gtLogger.LogError("socnet", "Server's feed response contained no posts section: {0}", jsonString);
                    return null;
                }
                jsonPosts = dResult["posts"] as List<object>;
            }else{
				gtLogger.LogError("socnet", "Server's feed response contained no posts section: {0}", jsonString);
				return null;
			}


        }else{
            jsonPosts = root["posts"] as List<object>;
        }

        if(jsonPosts == null)
        {
            gtLogger.LogError("socnet", "Failed to parse feed json's 'posts' element: {0}", jsonString);
            return null;
        }

        List<SocialPostData> posts = new List<SocialPostData>();
        foreach(object jsonPost in jsonPosts)
        {
            SocialPostData post = ProcessFeedPostData(jsonPost, jsonString);
            if(post != null)
            {
                posts.Add( post );
            }
        }

        return posts;
    }

    /// <summary>
    /// Turns one feed entry into a post. It returns null when the entry is not an object, when any
    /// required field is missing or null, when data is not an object, or when friend_like_data is
    /// present but not an object.
    /// </summary>
    private SocialPostData ProcessFeedPostData(object postObject, string jsonString)
    {
        Dictionary<string, object> postDict = postObject as Dictionary<string, object>;
        if(postDict == null)
        {
            gtLogger.LogWarning("socnet", "Failed to parse post json in feed json: {0}", jsonString);
            return null;
        }

        List<string> requiredFields = new List<string>
        {
            "post_id",
            "poster_id",
            "raw_ts",       // Raw timestamp (i.e. not string ago)
            "post_type",    // Enum of PostTypes in SocialPostData.cs
            "data"          // Required for post/gig props like text, image, etc.
        };

        foreach(string field in requiredFields)
        {
            if(!postDict.ContainsKey(field))
            {
                gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, jsonString);
                return null;
            }

            if(postDict[field] == null)
            {
                gtLogger.LogWarning("socnet", "Post json contained a null required field '{0}': {1}", field, jsonString);
                return null;
            }
        }

        SocialPostData post             = new SocialPostData();
        post.Id                         = (string)postDict["post_id"];
        post.AuthorId                   = (string)postDict["poster_id"];
        // raw_ts and post_type go through TryInt, so a value that does not parse becomes 0 rather
        // than rejecting the post.
        post.PostTime                   = (uint)TryInt(   "raw_ts",     postDict, jsonString, 0);
        post.PostType                   = (SocialPostData.PostTypes)TryInt("post_type",      postDict, jsonString, 0);
        // is_project is optional but, when present, is cast directly to bool.
        post.IsProjectItem              = postDict.ContainsKey("is_project") ? (bool)postDict["is_project"] : false;
        // A missing project_stars yields 0 and a logged warning.
        post.ProjectStars               = TryInt("project_stars", postDict, jsonString);

        Dictionary<string, object> data = postDict["data"] as Dictionary<string, object>;
        if(data == null)
        {
            gtLogger.LogWarning("socnet", "Failed to parse post json for required field 'data' in feed json: {0}", jsonString);
            return null;
        }

        //Optional stuff
        post.PostText                   = data.ContainsKey("post_text") ? (string)data["post_text"] : null;
        post.PostImageURL               = data.ContainsKey("post_image") ? (string)data["post_image"] : null;
        // A missing or unparsable life_time becomes 0; a missing gig_id becomes the empty string,
        // which keeps the post type from the JSON.
        post.LifeTime                   = TryInt(    "life_time",  data, jsonString, 0);
        post.GigId                      = data.ContainsKey("gig_id") ? (string)data["gig_id"] : string.Empty;

        // Video Data
        var social = GameManager.Instance.GetGtComponent<SocialNetwork>();
        // The video lookup happens only when a SocialNetwork component is found and the data has a
        // video_id.
        if (social && data.ContainsKey("video_id"))
        {
            post.VideoData = social.GetVideoPost((string)data["video_id"]);
        }


        //Get the friend like data, if we have it
        if(postDict.ContainsKey("friend_like_data"))
        {
            Dictionary<string, object> friendLikeData = postDict["friend_like_data"] as Dictionary<string, object>;
            if(friendLikeData == null)
            {
                gtLogger.LogWarning("socnet", "Failed to parse post json for required field 'friend_like_data' in feed json: {0}", jsonString);
                return null;
            }

            post.FriendLikes                = TryInt( "like_count", friendLikeData, jsonString, 0);
            post.IsLiked                    = false;
            if(friendLikeData.ContainsKey("liked"))
            {
                // The liked value is compared as lowercase text, so a JSON true (ToString gives
                // "True"), "true" and 1 all count as liked; any other value counts as not liked.
                string liked                = friendLikeData["liked"].ToString().ToLower();
                post.IsLiked                = (liked == "true" || liked == "1");
            }
        }

        if (postDict.ContainsKey("likes"))
        {
            // likes is converted to double, so an integer 3 becomes 3.0.
            post.LikesAwarded = System.Convert.ToDouble(postDict["likes"]);
        }

        //Secondary checks, child classes need to fill it out, but we can set appropriate values
        //  if it's just json.
        if(!string.IsNullOrEmpty(post.GigId))
        {
            post.PostType = SocialPostData.PostTypes.GigPost;
        }

        return post;
    }

    /// <summary>
    /// Expects {"result":{"posts":[...]}} with at least one entry. Only the first entry is parsed,
    /// and each failed step returns null.
    /// </summary>
    private SocialPostData ProcessPostJson(string jsonString)
    {


        Dictionary<string, object> root = Json.Deserialize(jsonString) as Dictionary<string, object>;
        if( root == null)
        {
            gtLogger.LogError("socnet", "Failed to parse feed json: {0}", jsonString);
            return null;
        }

        if(!root.ContainsKey("result"))
        {
            gtLogger.LogError("socnet", "Server's post response contained no result section: {0}", jsonString);
            return null;
        }

        Dictionary<string, object> result = root["result"] as Dictionary<string, object>;
        if(result == null || !result.ContainsKey("posts"))
        {
            gtLogger.LogError("socnet", "Server's post response result contained no post section");
            return null;
        }

        List<object> jsonPosts = result["posts"] as List<object>;
        if(jsonPosts == null)
        {
            gtLogger.LogError("socnet", "Failed to parse feed json's 'posts' element: {0}", jsonString);
            return null;
        }

        if(jsonPosts.Count == 0)
        {
            gtLogger.LogError("socnet", "No posts in post element: {0}", jsonString);
            return null;
        }

        return ProcessPostData(jsonPosts[0], jsonString);
    }

    /// <summary>
    /// Unlike the feed parser, the required fields are only checked for presence, not for null
    /// values. The author, time and type are set locally instead of being read from the reply.
    /// </summary>
    private SocialPostData ProcessPostData(object postObject, string jsonString)
    {
        Dictionary<string, object> post = postObject as Dictionary<string, object>;
        if(post == null)
        {
            gtLogger.LogWarning("socnet", "Failed to parse post json in feed json: {0}", jsonString);
            return null;
        }

        List<string> requiredFields = new List<string>
        {
            "post_text",    // Must match server's post_text
            "life_time",    // Must match server's life_time
            "post_id",
        };

        foreach(string field in requiredFields)
        {
            if(!post.ContainsKey(field))
            {
                gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, jsonString);
                return null;
            }
        }

        SocialPostData newPost          = new SocialPostData();
        newPost.Id                      = (string)post["post_id"];
        newPost.AuthorId                = playerId;
        // The post time comes from the local clock when the reply is handled, not from a server
        // timestamp.
        newPost.PostTime                = gtTime.SecondsSince1970(false);   //live timestamps
        newPost.PostType                = SocialPostData.PostTypes.PlayerPost;

        //Add in the rest - only optional
        newPost.PostText                = (string)post["post_text"];
        newPost.PostImageURL            = post.ContainsKey("post_image") ? (string)post["post_image"] : null;
        newPost.LifeTime                = TryInt(     "life_time", post, jsonString, 0);

        // Add in video data
        var social = GameManager.Instance.GetGtComponent<SocialNetwork>();
        if (social && post.ContainsKey("video_id"))
        {
            newPost.VideoData = social.GetVideoPost((string)post["video_id"]);
        }

        // A missing gig_id becomes the empty string, so the post stays a PlayerPost unless the
        // server supplied one.
        newPost.GigId                   = post.ContainsKey("gig_id") ? (string)post["gig_id"] : string.Empty;
        
        //Get the friend like data, if we have it
        if(post.ContainsKey("friend_like_data"))
        {
            Dictionary<string, object> friendLikeData = post["friend_like_data"] as Dictionary<string, object>;
            if(friendLikeData == null)
            {
                gtLogger.LogWarning("socnet", "Post json... couldn't parse 'friend_like_data'");
                return null;
            }

            newPost.FriendLikes = TryInt("like_count", friendLikeData, jsonString, 0);
            newPost.IsLiked = false;
            if(friendLikeData.ContainsKey("liked"))
            {
                string liked = friendLikeData["liked"].ToString().ToLower();
                newPost.IsLiked = (liked == "true" || liked == "1");
            }
        }


        //Secondary checks, child classes need to fill it out, but we can set appropriate values
        //  if it's just json.
        if(!string.IsNullOrEmpty(newPost.GigId))
        {
            newPost.PostType = SocialPostData.PostTypes.GigPost;
        }

        return newPost;
    }

    /// <summary>
    /// Reads a field as text and parses it as an int: 5 parses, but 5.5 or "abc" do not. A missing
    /// or null field returns defaultVal. A failed parse returns 0, because TryParse writes its out
    /// value even when it fails.
    /// </summary>
    private int TryInt(string field, Dictionary<string, object> postDict, string srcJson, int defaultVal = 0)
    {
        int toRet = defaultVal;

        if(!postDict.ContainsKey(field))
        {
            gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, srcJson);
            return toRet;
        }



        object fieldVal = postDict[field];
        if(fieldVal == null)
        {
            gtLogger.LogWarning("socnet", "Failed to parse '{0}' because it was null in post json: {1}", field, srcJson);
            return toRet;
        }

        string fieldStr = fieldVal.ToString();
        if(!int.TryParse(fieldStr, out toRet))
        {
            gtLogger.LogWarning("socnet", "Failed to parse '{0}' in post json: {1}", field, srcJson);
        }
        return toRet;
    }
}
