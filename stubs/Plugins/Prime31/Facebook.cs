// Stand-in for the Prime31 Facebook plugin: the result types the game reads and the profile
// image fetch. There is no real account; a fetched profile image is a blank texture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class Facebook
	{
		static Facebook sharedInstance;

		Facebook()
		{
		}

		public static Facebook instance
		{
			get
			{
				if (sharedInstance == null)
				{
					sharedInstance = new Facebook();
				}
				return sharedInstance;
			}
		}

		/// <summary>Calls back at once with a blank square texture, the size of a small Facebook profile picture.</summary>
		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
		{
			if (completionHandler != null)
			{
				completionHandler(new Texture2D(50, 50));
			}
		}
	}

	public class FacebookMeResult
	{
		public string id;
		public string first_name;
	}

	public class FacebookFriend
	{
		public string id;
		public string name;
	}

	public class FacebookFriendsResult
	{
		public List<FacebookFriend> data = new List<FacebookFriend>();
	}

	public class P31Error
	{
	}
}
