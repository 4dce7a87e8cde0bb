/*
 * Holds one social feed post and converts it to and from a dictionary with snake_case keys.
 * Deserialize copies only the keys that are present and resolves a video id through the
 * SocialNetwork component. Serialize writes fifteen fixed keys plus video_id when video data is
 * set. SecondaryText, NewsItemHeight, IsFeaturedNewsItem, ShowToGender, WasShownInFeed and the
 * awarded totals are not written. Archived and TotalLikes are computed on each read, not stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo;

public class SocialPostData
{
	/// <summary>
	/// Stored as integers under post_type (PlayerPost 0 through GigPost 4), so reordering members
	/// changes what saved data means.
	/// </summary>
	public enum PostTypes
	{
		PlayerPost,
		FriendPost,
		GamePost,
		NewsMessage,
		GigPost
	}

	private string id = string.Empty;
	private string authorId = string.Empty;
	private string messageTitle = string.Empty;
	private PostTypes postType; 
	private string postText = string.Empty;
	private string gigId = string.Empty;

	private string postImageURL;
	/// <summary>
	/// Compared against gtTime.SecondsSince1970 in Archived, so it holds the same count of seconds.
	/// </summary>
	private uint postTime;
	/// <summary>
	/// Seconds added to postTime to get the archive cutoff.
	/// </summary>
	private int lifeTime;
	private int friendLikes;
	private bool isLiked;
	private int newsItemHeight;
	private string externalLink = string.Empty;
	private string displayLink = string.Empty;
	private string secondaryText = string.Empty;
	private VideoPostData videoData;
	private bool isFeaturedNewsItem;
	private bool isProjectItem;
	private int projectStars;
	private int showToGender;
	/// <summary>
	/// Starts true; Deserialize and Serialize never touch it.
	/// </summary>
	private bool wasShownInFeed = true;
	
	public string Id 				   { get { return id; }   	 set { id = value; }}
	public string AuthorId  		   { get { return authorId; } 	 set { authorId = value; }}
	public string MessageTitle 		   { get { return messageTitle; }   set { messageTitle = value; }}
	public PostTypes PostType		   { get { return postType; }	 set { postType = value; }}
	public string PostText    		   { get { return postText; }	 set { postText = value; }}
	public string PostImageURL 		   { get { return postImageURL; }	 set { postImageURL = value; }}
	public VideoPostData VideoData     { get { return videoData; } set { videoData = value; }}

	public virtual uint PostTime   { get { return postTime; }	 set { postTime = value; }}
	public virtual int LifeTime 	   { get { return lifeTime; }	 set { lifeTime = value; }}
	public string GigId 			  { get { return gigId; }		 set { gigId = value; }}

	/// <summary>
	/// Adding a uint and an int gives a long, so the sum cannot wrap; postTime 1000 with lifeTime
	/// 60 is archived once the clock passes 1060.
	/// </summary>
	public virtual bool Archived		{ get { return gtTime.SecondsSince1970(false) > (postTime + lifeTime); } }

	public virtual int FriendLikes 			{ get { return friendLikes; } 	   set { friendLikes = value; } }
	public bool IsLiked						{ get { return isLiked; }		 	   set { isLiked = value; }}
	public virtual double LikesAwarded { get; set;}
	public virtual double FollowersAwarded { get; set;}
	
	/// <summary>
	/// LikesAwarded 12.5 plus FriendLikes 3 gives 15.5.
	/// </summary>
	public double TotalLikes { get { return (LikesAwarded + FriendLikes); } }
	
	public int NewsItemHeight { get { return newsItemHeight; } set { newsItemHeight = value; }}
	public string ExternalLink { get { return externalLink; } set { externalLink = value; }}
	public string DisplayLink { get { return displayLink; } set { displayLink = value; }}
	public string SecondaryText { get { return secondaryText; } set { secondaryText = value; }}

	public bool IsFeaturedNewsItem { get { return isFeaturedNewsItem; } set { isFeaturedNewsItem = value; }}

	public bool IsProjectItem	 { get { return isProjectItem; }	 set { isProjectItem = value; }}
	public int ProjectStars	 	 { get { return projectStars; } 	 set { projectStars = value; }}
	public int ShowToGender		 { get { return showToGender; } 	 set { showToGender = value; }}

	public bool WasShownInFeed   { get { return wasShownInFeed; }    set { wasShownInFeed = value; }}

	public override string ToString()
	{
        string str = string.Empty;
		str += "Post: " 		+ this.id 				+ "\n";
        str += "Author Id: " + this.authorId + "\n";
		str += "Type: " 		+ this.postType 			+ "\n";
		str += "Text: " 		+ this.postText 			+ "\n";
        str += "Image URL: " + this.postImageURL + "\n";
		str += "Time: " 		+ this.postTime 			+ "\n";
		str += "Life: " 		+ this.lifeTime 			+ "\n";
		str += "Archived: " + this.Archived + "\n";
        str += "Likes: " + this.friendLikes + "\n";
        str += "Project Stars: " + this.projectStars;
		
		return str;
	}
	
	/// <summary>
	/// A missing key leaves the current value alone. A present non-string value for a string key
	/// becomes null through the as cast. Numeric and boolean keys go through Convert, which throws
	/// on text it cannot parse.
	/// </summary>
	public virtual void Deserialize( Dictionary<string,object> data )
	{
		object temp = null;
		if ( data.TryGetValue("post_id", out temp ) )
			id = temp as string;
		
		if ( data.TryGetValue("author_id", out temp) )
			authorId = temp as string;
		
		if ( data.TryGetValue("message_title", out temp) )
			messageTitle = temp as string;
		
		if ( data.TryGetValue("post_type", out temp) )
            postType = (PostTypes)System.Convert.ToInt32(temp);
		
		if ( data.TryGetValue("post_text", out temp ) )
			postText = temp as string;

		if ( data.TryGetValue("post_image_url", out temp ) )
			postImageURL = temp as string;

		if ( data.TryGetValue("post_time", out temp) )
			postTime = System.Convert.ToUInt32(temp);

		if ( data.TryGetValue("life_time", out temp) )
			lifeTime = System.Convert.ToInt32(temp);

		if (data.TryGetValue("gig_id", out temp))
			gigId = temp as string;

        if ( data.TryGetValue("friend_likes", out temp) )
            friendLikes = System.Convert.ToInt32(temp);

		if ( data.TryGetValue("is_liked", out temp))
			isLiked = System.Convert.ToBoolean(temp);

		// videoData changes only when the id is non-empty and SocialNetwork exists; otherwise any
		// earlier value stays.
		if ( data.TryGetValue("video_id", out temp))
		{
			string videoId = temp as string;
			if (!string.IsNullOrEmpty(videoId))
			{
				SocialNetwork social = GameManager.Instance.GetGtComponent<SocialNetwork>();
				if (social)
				{
					videoData = social.GetVideoPost(videoId);
				}
			}
		}

		if (data.TryGetValue("is_project", out temp))
			isProjectItem = System.Convert.ToBoolean(temp);

		if (data.TryGetValue("project_stars", out temp))
            projectStars = System.Convert.ToInt32(temp);

		if (data.TryGetValue("external_link", out temp))
			externalLink = temp as string;

		if (data.TryGetValue("display_link", out temp))
			displayLink = temp as string;
	}
	
	/// <summary>
	/// Builds a new dictionary on each call; the keys match the ones Deserialize reads.
	/// </summary>
	public virtual Dictionary<string,object> Serialize( )
	{
		Dictionary<string,object> data = new Dictionary<string,object>();
		data.Add("post_id", id);
		data.Add("author_id", authorId);
		data.Add("message_title", messageTitle);
		data.Add("post_type", (int)postType);
		data.Add("post_text", postText);
		data.Add("post_image_url", postImageURL);
		data.Add("post_time", postTime);
		data.Add("life_time", lifeTime);
		data.Add("gig_id", gigId);
		data.Add("friend_likes", friendLikes);
		data.Add("is_liked", isLiked);
		data.Add("is_project", isProjectItem);
		data.Add("project_stars", projectStars);
		data.Add("external_link", externalLink);
		data.Add("display_link", displayLink);
        // video_id is omitted without video data; on a later Deserialize, that absence leaves
        // videoData unchanged.
        if (videoData != null)
            data.Add("video_id", videoData.VideoId);
        return data;
	}
}
