// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 (a free port, or the one asked for)
// that keeps its state in memory and answers the game's requests (pellaNo.Web.gtRequest) with JSON. The
// x-blammoapp-* headers and their md5 are accepted unchecked (the game's salts are placeholders). Routes
// are listed in AddRoutes, one line each; in a path, "{name}" takes one segment and "{*name}" the rest.
// Its remote constants (kill switches among them), the live and minimum app versions and the soft update's
// bundles, videos and level packs (files of AssetFolder) are set by console lines (Command). Quiet: only
// errors (an unknown route, a failing answer) are written, to standard error.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
	public sealed class LocalServer : IDisposable
	{
		/// <summary>The kill switches the update check hands out; 1 turns a feature off.</summary>
		static readonly string[] KillSwitches =
		{
			"feed", "saving", "gacha", "clock_cheating", "headshots_save", "headshots_load", "social_post_upload",
			"get_friends_on_resume", "remove_dupe_goals", "randomize_profs", "sdk_zenmetor_analytics", "sdk_upsight",
			"sdk_crittercism", "sdk_facebook", "sdk_adcolony", "sdk_fyber", "sdk_adjust", "sdk_unity_ads", "sdk_mopub",
			"sdk_kontagent", "sdk_helpshift", "sdk_applovin", "sdk_applovin_load", "sdk_inmobi", "sdk_inmobi_load"
		};

		delegate object Handler(Request request);

		/// <summary>One request as the answers see it: path arguments, query and body.</summary>
		sealed class Request
		{
			public string Method;
			public string Path;
			public Dictionary<string, string> Args = new Dictionary<string, string>();
			public NameValueCollection Query;
			public string Body;
		}

		/// <summary>A refused request: answered with this status and the error body.</summary>
		sealed class Refusal : Exception
		{
			public readonly int Status;

			public Refusal(int status, string reason) : base(reason)
			{
				Status = status;
			}
		}

		/// <summary>A krew: its members in join order (the leader first), the open invites and the gigs it finished.</summary>
		sealed class Group
		{
			public string Id;
			public string Name;
			public int Capacity = 3;
			public int Gigs;
			public string LeaderId;
			public List<KeyValuePair<string, long>> Members = new List<KeyValuePair<string, long>>();
			public Dictionary<string, long> Invites = new Dictionary<string, long>();
		}

		/// <summary>A group gig: its definition's tasks, each with three options (state, owner, project reward).</summary>
		sealed class Gig
		{
			public string Id;
			public string GroupId;
			public string ProjectName;
			public long StartTime;
			public int MaxActiveTasks;
			public string State = "active";
			public List<string> Members = new List<string>();
			public List<string> TaskIds = new List<string>();
			public List<string> ActiveTaskIds = new List<string>();
			public Dictionary<string, GigOption[]> Tasks = new Dictionary<string, GigOption[]>();
		}

		sealed class GigOption
		{
			public string State = "unclaimed";
			public string Owner = string.Empty;
			public int Reward;
		}

		sealed class Route
		{
			public string Method;
			public string[] Segments;
			public Handler Answer;
		}

		/// <summary>A message waiting in a player's box: its id, type, sender and data ({"msg_data": {...}}).</summary>
		sealed class Message
		{
			public string Id;
			public uint Type;
			public string From;
			public JsonElement Data;
		}

		/// <summary>A feed post: who made it, for whom, when, its data and who liked it with what fame.</summary>
		sealed class Post
		{
			public string Id;
			public string PosterId;
			public string RecipientId;
			public int Type;
			public long Time;
			public long Ttl;
			public bool IsProject;
			public int ProjectStars;
			public Dictionary<string, object> Data = new Dictionary<string, object>();
			public Dictionary<string, double> Likers = new Dictionary<string, double>();
		}

		readonly HttpListener listener;
		readonly Thread thread;
		readonly List<Route> routes = new List<Route>();

		/// <summary>The state the answers share; taken by the server thread and by console lines.</summary>
		readonly object state = new object();
		readonly Dictionary<string, object> constants = new Dictionary<string, object>();
		readonly Dictionary<string, List<Message>> messageBoxes = new Dictionary<string, List<Message>>();
		int lastMessageId;
		/// <summary>The community event's goals (totals), and each player's contribution.</summary>
		static readonly int[] CommunityGoals = { 1000, 5000, 20000 };
		readonly Dictionary<string, long> contributions = new Dictionary<string, long>();
		/// <summary>The crossover variables each player's games share.</summary>
		readonly Dictionary<string, Dictionary<string, string>> crossoverVars = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>Each player's last uploaded save, {"meta", "summary", "save"}, by player id.</summary>
		readonly Dictionary<string, JsonElement> saves = new Dictionary<string, JsonElement>();
		/// <summary>The social account labels attached to each player ("fb_&lt;id&gt;").</summary>
		readonly Dictionary<string, HashSet<string>> labels = new Dictionary<string, HashSet<string>>();
		/// <summary>The krews and the group gigs, by id.</summary>
		readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
		readonly Dictionary<string, Gig> gigs = new Dictionary<string, Gig>();
		int lastGroupId;
		int lastGigId;
		/// <summary>Each player's public record (char_summary's "summary"), by player id.</summary>
		readonly Dictionary<string, JsonElement> summaries = new Dictionary<string, JsonElement>();
		/// <summary>The players each player follows (following is mutual: friends).</summary>
		readonly Dictionary<string, HashSet<string>> follows = new Dictionary<string, HashSet<string>>();
		readonly List<Post> posts = new List<Post>();
		int lastPostId;
		/// <summary>Uploaded files (post images) by "bucket/key".</summary>
		readonly Dictionary<string, string> uploads = new Dictionary<string, string>();

		/// <summary>"http://127.0.0.1:&lt;port&gt;": the game's server setting (host, no path).</summary>
		public string BaseUrl { get; }

		/// <summary>
		/// Starts a server on a free loopback port; it answers until disposed.
		/// </summary>
		public static LocalServer Start()
		{
			for (int attempt = 1; ; attempt++)
			{
				int port = FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
				try
				{
					listener.Start();
					return new LocalServer(listener, port);
				}
				catch (HttpListenerException) when (attempt < 10)
				{
					// Another program took the port between the probe and the start.
					listener.Close();
				}
			}
		}

		/// <summary>
		/// Starts a server on the given loopback port; it answers until disposed.
		/// </summary>
		public static LocalServer Start(int port)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			return new LocalServer(listener, port);
		}

		LocalServer(HttpListener listener, int port)
		{
			this.listener = listener;
			BaseUrl = "http://127.0.0.1:" + port;
			foreach (string name in KillSwitches)
				constants[name] = 0;
			AddRoutes();
			thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Dispose()
		{
			listener.Close();
			thread.Join(2000);
		}

		void AddRoutes()
		{
			AddRoute("GET", "/update_check", UpdateCheck);
			AddRoute("GET", "/version_check", VersionCheck);
			AddRoute("GET", "/msg/{pid}", GetMessages);
			AddRoute("POST", "/msg/{pid}", SendMessage);
			AddRoute("POST", "/msg_delete/{pid}", DeleteMessages);
			AddRoute("GET", "/xvars/{pid}", GetCrossoverVars);
			AddRoute("POST", "/xvars/{pid}", SetCrossoverVars);
			AddRoute("POST", "/community/{pid}", Contribute);
			AddRoute("POST", "/save/{pid}", UploadSave);
			AddRoute("GET", "/save/{pid}", DownloadSave);
			AddRoute("GET", "/save_info", SaveInfo);
			AddRoute("POST", "/save_delete/{pid}", DeleteSave);
			AddRoute("POST", "/labels_add/{pid}", AddLabels);
			AddRoute("GET", "/group/{gid}", GetGroup);
			AddRoute("POST", "/group_create", CreateGroup);
			AddRoute("POST", "/group_join/{gid}", JoinGroup);
			AddRoute("POST", "/group_name/{gid}", RenameGroup);
			AddRoute("POST", "/group_invite/{gid}", InviteToGroup);
			AddRoute("POST", "/group_cancel_invite/{gid}", CancelGroupInvite);
			AddRoute("POST", "/group_leave/{gid}", LeaveGroup);
			AddRoute("POST", "/group_kick/{gid}/{mid}", KickFromGroup);
			AddRoute("POST", "/group_request_invite/{gid}", RequestGroupInvite);
			AddRoute("GET", "/gig/{gig}", GetGig);
			AddRoute("POST", "/gig_create", CreateGig);
			AddRoute("POST", "/gig_join/{gig}", JoinGig);
			AddRoute("POST", "/gig_claim_task/{gig}/{task}/{option}", ClaimGigTask);
			AddRoute("POST", "/gig_complete_task/{gig}/{task}/{option}", CompleteGigTask);
			AddRoute("POST", "/char_summary/{pid}/{char}", SaveSummary);
			AddRoute("GET", "/char_summary/{pid}/{char}", GetSummary);
			AddRoute("GET", "/follow_summaries/{pid}", FollowSummaries);
			AddRoute("POST", "/follow_labels/{pid}", FollowLabels);
			AddRoute("POST", "/follow/{pid}", Follow);
			AddRoute("GET", "/feed_global/{pid}", FeedGlobal);
			AddRoute("POST", "/like/{author}/{post}", Like);
			AddRoute("POST", "/feed_post_nb64/{recipient}/{*meta}", PostWithImage);
			AddRoute("POST", "/feed_post_url/{recipient}", PostForUpload);
			AddRoute("POST", "/upload/{bucket}/{*key}", Upload);
			AddRoute("GET", "/upload/{bucket}/{*key}", Download);
			AddRoute("GET", "/video_reward/{network}", VideoReward);
			AddRoute("GET", "/assets/{*file}", AssetFile);
		}

		/// <summary>
		/// One console line of the server: "set &lt;key&gt; &lt;value&gt;" sets a remote constant (a kill
		/// switch is killed at 1), "constants" lists them. Answers what it did.
		/// </summary>
		public string Command(string line)
		{
			string[] words = (line ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			lock (state)
			{
				if (words.Length == 3 && words[0] == "set")
				{
					int number;
					constants[words[1]] = int.TryParse(words[2], out number) ? (object)number : words[2];
					return words[1] + " = " + words[2];
				}
				if (words.Length == 1 && words[0] == "constants")
				{
					List<string> lines = new List<string>();
					foreach (KeyValuePair<string, object> constant in constants)
						lines.Add(constant.Key + " = " + constant.Value);
					return string.Join("\n", lines);
				}
				string softUpdate = words.Length > 0 ? SoftUpdateCommand(words) : null;
				if (softUpdate != null)
					return softUpdate;
			}
			return "Usage: set <key> <value> | constants | " + SoftUpdateUsage;
		}

		#region Answers

		/// <summary>
		/// The soft update, which is also the server time sync: remote constants (kill switches), the
		/// server's clock in Unix seconds, and the app's entry: update title and message, asset
		/// bundles, videos, level packs and level videos as the console offered them (each {"url",
		/// "version", "background_level", "immediate_level", "requires_restart"}).
		/// </summary>
		object UpdateCheck(Request request)
		{
			Dictionary<string, object> sent;
			lock (state)
				sent = new Dictionary<string, object>(constants);

			return new Dictionary<string, object>
			{
				{ "server_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
				{ "constants", sent },
				{ "app", new Dictionary<string, object>
					{
						{ "title", "" },
						{ "msg", "" },
						{ "bundles", Offered("bundles") },
						{ "videos", Offered("videos") },
						{ "level_packs", Offered("level_packs") },
						{ "level_videos", Offered("level_videos") }
					}
				}
			};
		}

		/// <summary>
		/// The live app version and the oldest supported one; the game compares its own with them.
		/// </summary>
		object VersionCheck(Request request)
		{
			lock (state)
				return new Dictionary<string, object> { { "live_version", liveVersion }, { "min_version", minVersion } };
		}

		/// <summary>
		/// The messages waiting for the player, oldest first:
		/// {"messages": [{"id", "type", "from", "data": {"msg_data": {...}}}]}.
		/// </summary>
		object GetMessages(Request request)
		{
			List<object> listed = new List<object>();
			lock (state)
			{
				foreach (Message message in MessageBox(request.Args["pid"]))
				{
					listed.Add(new Dictionary<string, object> { { "id", message.Id }, { "type", message.Type }, { "from", message.From }, { "data", message.Data } });
				}
			}
			return new Dictionary<string, object> { { "messages", listed } };
		}

		/// <summary>
		/// Puts a message into the player's box: ?id=&lt;sender&gt;&amp;type=&lt;type&gt;, the body is
		/// its data. Answers {"id"} of the new message.
		/// </summary>
		object SendMessage(Request request)
		{
			Message message = new Message
			{
				Type = uint.Parse(request.Query["type"]),
				From = request.Query["id"] ?? string.Empty,
				Data = JsonSerializer.Deserialize<JsonElement>(request.Body)
			};
			// A gift a player sends (type 200, {"gifts"}) reaches the friend as an item gift (type 10).
			if (message.Type == 200)
				message.Type = 10;
			lock (state)
			{
				message.Id = (++lastMessageId).ToString();
				MessageBox(request.Args["pid"]).Add(message);
			}
			return new Dictionary<string, object> { { "id", message.Id } };
		}

		/// <summary>
		/// Takes the messages {"ids": [...]} out of the player's box; answers {"deleted"}, how many.
		/// </summary>
		object DeleteMessages(Request request)
		{
			List<string> ids = new List<string>();
			foreach (JsonElement id in JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("ids").EnumerateArray())
				ids.Add(id.GetString());
			int deleted;
			lock (state)
			{
				deleted = MessageBox(request.Args["pid"]).RemoveAll(message => ids.Contains(message.Id));
			}
			return new Dictionary<string, object> { { "deleted", deleted } };
		}

		/// <summary>
		/// The crossover variables the player's games share: {"vars": {"&lt;var&gt;": "&lt;value&gt;"}}.
		/// </summary>
		object GetCrossoverVars(Request request)
		{
			Dictionary<string, string> vars;
			lock (state)
			{
				vars = crossoverVars.TryGetValue(request.Args["pid"], out vars) ? new Dictionary<string, string>(vars) : new Dictionary<string, string>();
			}
			return new Dictionary<string, object> { { "vars", vars } };
		}

		/// <summary>
		/// Sets crossover variables the player's games share from the body {"&lt;var&gt;": "&lt;value&gt;"};
		/// answers {"set"}, how many.
		/// </summary>
		object SetCrossoverVars(Request request)
		{
			int set = 0;
			lock (state)
			{
				Dictionary<string, string> vars;
				if (!crossoverVars.TryGetValue(request.Args["pid"], out vars))
				{
					vars = new Dictionary<string, string>();
					crossoverVars[request.Args["pid"]] = vars;
				}
				foreach (JsonProperty property in JsonSerializer.Deserialize<JsonElement>(request.Body).EnumerateObject())
				{
					vars[property.Name] = property.Value.ToString();
					set++;
				}
			}
			return new Dictionary<string, object> { { "set", set } };
		}

		/// <summary>
		/// Sets the player's contribution to the community event from {"droplets": n}; answers the total
		/// of every player's and the goals: {"progress", "goals": [...]}.
		/// </summary>
		object Contribute(Request request)
		{
			long droplets = JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("droplets").GetInt64();
			long total = 0;
			lock (state)
			{
				contributions[request.Args["pid"]] = droplets;
				foreach (long contribution in contributions.Values)
					total += contribution;
			}
			return new Dictionary<string, object> { { "progress", total }, { "goals", CommunityGoals } };
		}

		/// <summary>
		/// What a rewarded video of each reward type pays: the currency message's type code ("0" cash,
		/// "1" gems, "2" energy past the cap), the amount and the text shown.
		/// </summary>
		static readonly Dictionary<string, (string Code, int Amount, string Text)> VideoRewards = new Dictionary<string, (string, int, string)>
		{
			{ "cash", ("0", 50, "You earned $50 for watching a video.") },
			{ "gems", ("1", 2, "You earned 2 K-Gems for watching a video.") },
			{ "energy", ("2", 5, "You earned 5 energy for watching a video.") },
		};

		/// <summary>
		/// An ad network's server-to-server callback for a video watched to the end,
		/// ?sid=&lt;player id&gt;_&lt;reward type&gt;: puts the reward, a currency message (type 1) from the
		/// network, into the player's box. Answers {"id"} of the message.
		/// </summary>
		object VideoReward(Request request)
		{
			string sid = request.Query["sid"] ?? string.Empty;
			int split = sid.LastIndexOf('_');
			var reward = VideoRewards[sid.Substring(split + 1)];
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{ "msg_data", new Dictionary<string, object> { { "type", reward.Code }, { "val", reward.Amount }, { "msg", reward.Text } } }
			};
			Message message = new Message { Type = 1, From = request.Args["network"], Data = JsonSerializer.SerializeToElement(data) };
			lock (state)
			{
				message.Id = (++lastMessageId).ToString();
				MessageBox(sid.Substring(0, Math.Max(0, split))).Add(message);
			}
			return new Dictionary<string, object> { { "id", message.Id } };
		}

		/// <summary>
		/// Keeps the player's uploaded save {"meta", "summary", "save"} in place of the last one.
		/// </summary>
		object UploadSave(Request request)
		{
			JsonElement upload = JsonSerializer.Deserialize<JsonElement>(request.Body);
			lock (state)
				saves[request.Args["pid"]] = upload;
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// The player's save: {"meta", "save"}; {} when the server holds none.
		/// </summary>
		object DownloadSave(Request request)
		{
			JsonElement upload;
			lock (state)
			{
				if (!saves.TryGetValue(request.Args["pid"], out upload))
					return new Dictionary<string, object>();
			}
			return new Dictionary<string, object> { { "meta", upload.GetProperty("meta") }, { "save", upload.GetProperty("save") } };
		}

		/// <summary>
		/// The saves found for ?ids= (comma separated): a player id finds that player's save, a social
		/// account label the saves of every player it is attached to. {"saves": [{"meta", "summary"}]}.
		/// </summary>
		object SaveInfo(Request request)
		{
			List<string> found = new List<string>();
			lock (state)
			{
				foreach (string id in (request.Query["ids"] ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (saves.ContainsKey(id) && !found.Contains(id))
						found.Add(id);
					foreach (KeyValuePair<string, HashSet<string>> player in labels)
					{
						if (player.Value.Contains(id) && saves.ContainsKey(player.Key) && !found.Contains(player.Key))
							found.Add(player.Key);
					}
				}

				List<object> listed = new List<object>();
				foreach (string playerId in found)
					listed.Add(new Dictionary<string, object> { { "meta", saves[playerId].GetProperty("meta") }, { "summary", saves[playerId].GetProperty("summary") } });
				return new Dictionary<string, object> { { "saves", listed } };
			}
		}

		/// <summary>
		/// Deletes the player's save; answers {"deleted"}: whether there was one.
		/// </summary>
		object DeleteSave(Request request)
		{
			lock (state)
				return new Dictionary<string, object> { { "deleted", saves.Remove(request.Args["pid"]) } };
		}

		/// <summary>
		/// Attaches the social account labels {"labels": [...]} to the player.
		/// </summary>
		object AddLabels(Request request)
		{
			lock (state)
			{
				HashSet<string> attached;
				if (!labels.TryGetValue(request.Args["pid"], out attached))
				{
					attached = new HashSet<string>();
					labels[request.Args["pid"]] = attached;
				}
				foreach (JsonElement label in JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("labels").EnumerateArray())
					attached.Add(label.GetString());
			}
			return new Dictionary<string, object>();
		}

		/// <summary>Keeps the player's public record {"summary": {...}}.</summary>
		object SaveSummary(Request request)
		{
			JsonElement summary = JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("summary");
			lock (state)
				summaries[request.Args["pid"]] = summary;
			return new Dictionary<string, object>();
		}

		/// <summary>The player's record: {"content": {"accts": {pid: {"chars": {"char_1": {...}}}}}} (no accts if unknown).</summary>
		object GetSummary(Request request)
		{
			Dictionary<string, object> accts = new Dictionary<string, object>();
			lock (state)
			{
				JsonElement summary;
				if (summaries.TryGetValue(request.Args["pid"], out summary))
					accts[request.Args["pid"]] = Chars(request.Args["pid"], summary);
			}
			return new Dictionary<string, object> { { "content", new Dictionary<string, object> { { "accts", accts } } } };
		}

		/// <summary>The records of the players the player follows: {"summaries": {pid: {"chars": {"char_1": {...}}}}}.</summary>
		object FollowSummaries(Request request)
		{
			Dictionary<string, object> listed = new Dictionary<string, object>();
			lock (state)
			{
				foreach (string friend in Following(request.Args["pid"]))
				{
					JsonElement summary;
					if (summaries.TryGetValue(friend, out summary))
						listed[friend] = Chars(friend, summary);
				}
			}
			return new Dictionary<string, object> { { "summaries", listed } };
		}

		/// <summary>
		/// The player's social account friends {"labels": [...]}: the player and each player a label
		/// is attached to (labels_add) follow each other.
		/// </summary>
		object FollowLabels(Request request)
		{
			string playerId = request.Args["pid"];
			lock (state)
			{
				foreach (JsonElement label in JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("labels").EnumerateArray())
				{
					foreach (KeyValuePair<string, HashSet<string>> player in labels)
					{
						if (player.Key != playerId && player.Value.Contains(label.GetString()))
						{
							Following(playerId).Add(player.Key);
							Following(player.Key).Add(playerId);
						}
					}
				}
			}
			return new Dictionary<string, object>();
		}

		/// <summary>The player and each of {"targets": [...]} follow each other.</summary>
		object Follow(Request request)
		{
			string playerId = request.Args["pid"];
			lock (state)
			{
				foreach (JsonElement target in JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("targets").EnumerateArray())
				{
					if (target.GetString() == playerId)
						continue;
					Following(playerId).Add(target.GetString());
					Following(target.GetString()).Add(playerId);
				}
			}
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// The live posts of the player and of those the player follows, newest first: ?count=N,
		/// &amp;after=T (newer than T) or &amp;before=T (older than T). {"posts": [...]}.
		/// </summary>
		object FeedGlobal(Request request)
		{
			string playerId = request.Args["pid"];
			int count = int.Parse(request.Query["count"] ?? "10");
			long after = long.Parse(request.Query["after"] ?? "0");
			long before = long.Parse(request.Query["before"] ?? long.MaxValue.ToString());
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			List<object> listed = new List<object>();
			lock (state)
			{
				HashSet<string> friends = Following(playerId);
				for (int i = posts.Count - 1; i >= 0 && listed.Count < count; i--)
				{
					Post post = posts[i];
					bool mine = post.PosterId == playerId || post.RecipientId == playerId;
					if ((mine || friends.Contains(post.PosterId)) && post.Time + post.Ttl > now && post.Time > after && post.Time < before)
						listed.Add(PostJson(post, playerId));
				}
			}
			return new Dictionary<string, object> { { "posts", listed } };
		}

		/// <summary>
		/// ?liker=&lt;pid&gt;&amp;fame=&lt;fame&gt; likes the post (once a player); answers the post as
		/// the liker sees it, {"posts": [...]}.
		/// </summary>
		object Like(Request request)
		{
			string liker = request.Query["liker"] ?? string.Empty;
			lock (state)
			{
				Post post = posts.Find(p => p.Id == request.Args["post"] && p.PosterId == request.Args["author"]);
				if (post == null)
					throw new KeyNotFoundException("No post " + request.Args["post"] + " by " + request.Args["author"]);
				if (!post.Likers.ContainsKey(liker))
					post.Likers[liker] = double.Parse(request.Query["fame"] ?? "0", System.Globalization.CultureInfo.InvariantCulture);
				return new Dictionary<string, object> { { "posts", new List<object> { PostJson(post, liker) } } };
			}
		}

		/// <summary>
		/// A post whose data is the path's base64 JSON {"post_type", "poster_id", "category", "ttl",
		/// "feedData"} and whose image is the body (a selfie's). {"result": {"posts": [...]}}.
		/// </summary>
		object PostWithImage(Request request)
		{
			JsonElement meta = JsonSerializer.Deserialize<JsonElement>(Convert.FromBase64String(request.Args["meta"]));
			lock (state)
			{
				Post post = AddPost(request.Args["recipient"], meta);
				if (meta.GetProperty("category").GetString() == "selfie")
				{
					uploads["posts/" + post.Id + ".jpg"] = request.Body;
					post.Data["post_image"] = BaseUrl + "/upload/posts/" + post.Id + ".jpg";
				}
				return new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "posts", new List<object> { post.Data } } } } };
			}
		}

		/// <summary>
		/// A post of the body's JSON whose image is uploaded after: {"upload_info": {"bucket", "key"},
		/// "result": {"posts": [...]}}.
		/// </summary>
		object PostForUpload(Request request)
		{
			JsonElement meta = JsonSerializer.Deserialize<JsonElement>(request.Body);
			lock (state)
			{
				Post post = AddPost(request.Args["recipient"], meta);
				string key = post.Id + ".jpg";
				if (meta.GetProperty("category").GetString() == "selfie")
					post.Data["post_image"] = BaseUrl + "/upload/posts/" + key;
				return new Dictionary<string, object>
				{
					{ "upload_info", new Dictionary<string, object> { { "bucket", "posts" }, { "key", key } } },
					{ "result", new Dictionary<string, object> { { "posts", new List<object> { post.Data } } } }
				};
			}
		}

		/// <summary>Keeps an uploaded file (the body) under its bucket and key.</summary>
		object Upload(Request request)
		{
			lock (state)
				uploads[request.Args["bucket"] + "/" + request.Args["key"]] = request.Body;
			return new Dictionary<string, object>();
		}

		/// <summary>An uploaded file.</summary>
		object Download(Request request)
		{
			lock (state)
				return uploads[request.Args["bucket"] + "/" + request.Args["key"]];
		}

		Post AddPost(string recipientId, JsonElement meta)
		{
			JsonElement feedData = meta.GetProperty("feedData");
			Post post = new Post
			{
				Id = "post_" + (++lastPostId),
				PosterId = meta.GetProperty("poster_id").GetString(),
				RecipientId = recipientId,
				Type = meta.GetProperty("post_type").GetInt32(),
				// Stamped in seconds, each after the last, so that "before" and "after" tell any two apart.
				Time = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), posts.Count > 0 ? posts[posts.Count - 1].Time + 1 : 0),
				Ttl = meta.GetProperty("ttl").GetInt64()
			};
			post.Data["post_id"] = post.Id;
			foreach (JsonProperty field in feedData.EnumerateObject())
			{
				if (field.Name == "is_project")
					post.IsProject = field.Value.GetBoolean();
				else if (field.Name == "project_stars")
					post.ProjectStars = field.Value.GetInt32();
				else
					post.Data[field.Name] = field.Value;
			}
			posts.Add(post);
			return post;
		}

		/// <summary>
		/// The post as a player sees it: its likes are the players' likes (like_count, whether this
		/// player liked it) and their reach, the sum of the likers' fame.
		/// </summary>
		static object PostJson(Post post, string playerId)
		{
			double reach = 0;
			foreach (double fame in post.Likers.Values)
				reach += fame;
			return new Dictionary<string, object>
			{
				{ "post_id", post.Id }, { "poster_id", post.PosterId }, { "raw_ts", post.Time }, { "post_type", post.Type },
				{ "data", post.Data }, { "is_project", post.IsProject }, { "project_stars", post.ProjectStars },
				{ "friend_like_data", new Dictionary<string, object> { { "like_count", post.Likers.Count }, { "liked", post.Likers.ContainsKey(playerId) } } },
				{ "likes", reach }
			};
		}

		/// <summary>The record with the krew the player is in ("group_id", "group_name").</summary>
		Dictionary<string, object> Chars(string playerId, JsonElement summary)
		{
			Dictionary<string, object> record = JsonSerializer.Deserialize<Dictionary<string, object>>(summary.GetRawText());
			foreach (Group group in groups.Values)
			{
				if (IsMember(group, playerId))
				{
					record["group_id"] = group.Id;
					record["group_name"] = group.Name;
				}
			}
			return new Dictionary<string, object> { { "chars", new Dictionary<string, object> { { "char_1", record } } } };
		}

		HashSet<string> Following(string playerId)
		{
			HashSet<string> following;
			if (!follows.TryGetValue(playerId, out following))
			{
				following = new HashSet<string>();
				follows[playerId] = following;
			}
			return following;
		}

		List<Message> MessageBox(string playerId)
		{
			List<Message> box;
			if (!messageBoxes.TryGetValue(playerId, out box))
			{
				box = new List<Message>();
				messageBoxes[playerId] = box;
			}
			return box;
		}

		#endregion

		#region Groups and gigs

		/// <summary>
		/// The group JSON: {"result": {"&lt;id&gt;": {"name", "capacity", "id", "gigs", "members":
		/// {"&lt;n&gt;": {"id", "rank", "join_time"}}, "invites": {"&lt;friendId&gt;": {"sent_at"}}}}}.
		/// </summary>
		static object GroupAnswer(Group group)
		{
			Dictionary<string, object> members = new Dictionary<string, object>();
			foreach (KeyValuePair<string, long> member in group.Members)
			{
				members[members.Count.ToString()] = new Dictionary<string, object>
				{
					{ "id", member.Key }, { "rank", member.Key == group.LeaderId ? "leader" : "member" }, { "join_time", member.Value }
				};
			}
			Dictionary<string, object> invites = new Dictionary<string, object>();
			foreach (KeyValuePair<string, long> invite in group.Invites)
				invites[invite.Key] = new Dictionary<string, object> { { "sent_at", invite.Value } };
			return new Dictionary<string, object>
			{
				{ "result", new Dictionary<string, object>
					{
						{ group.Id, new Dictionary<string, object>
							{
								{ "name", group.Name }, { "capacity", group.Capacity }, { "id", group.Id }, { "gigs", group.Gigs },
								{ "members", members }, { "invites", invites }
							}
						}
					}
				}
			};
		}

		Group FindGroup(Request request)
		{
			Group group;
			if (!groups.TryGetValue(request.Args["gid"], out group))
				throw new Refusal(404, "No group " + request.Args["gid"]);
			return group;
		}

		static bool IsMember(Group group, string playerId)
		{
			return group.Members.Exists(member => member.Key == playerId);
		}

		/// <summary>
		/// Takes the player out of the group; the oldest member left leads, and an empty group is gone.
		/// </summary>
		void RemoveMember(Group group, string playerId)
		{
			group.Members.RemoveAll(member => member.Key == playerId);
			if (group.Members.Count == 0)
				groups.Remove(group.Id);
			else if (group.LeaderId == playerId)
				group.LeaderId = group.Members[0].Key;
		}

		/// <summary>
		/// Puts a group message into a player's box: {"msg_data": {"friendId", "groupId", "groupName"}}.
		/// </summary>
		void SendGroupMessage(string recipient, uint type, string friendId, Group group)
		{
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{ "msg_data", new Dictionary<string, object> { { "friendId", friendId }, { "groupId", group.Id }, { "groupName", group.Name } } }
			};
			Message message = new Message { Type = type, From = friendId, Data = JsonSerializer.SerializeToElement(data) };
			message.Id = (++lastMessageId).ToString();
			MessageBox(recipient).Add(message);
		}

		/// <summary>Tells every member but one that the group changed (type 100).</summary>
		void SendGroupUpdated(Group group, string changedBy)
		{
			foreach (KeyValuePair<string, long> member in group.Members)
			{
				if (member.Key != changedBy)
					SendGroupMessage(member.Key, 100, changedBy, group);
			}
		}

		object GetGroup(Request request)
		{
			lock (state)
				return GroupAnswer(FindGroup(request));
		}

		/// <summary>?id=&lt;leader&gt;&amp;name=: a new krew led by the player, who leaves any other.</summary>
		object CreateGroup(Request request)
		{
			string playerId = request.Query["id"];
			lock (state)
			{
				foreach (Group other in new List<Group>(groups.Values))
				{
					if (IsMember(other, playerId))
						RemoveMember(other, playerId);
				}
				Group group = new Group { Id = "g" + (++lastGroupId), Name = request.Query["name"] ?? string.Empty, LeaderId = playerId };
				group.Members.Add(new KeyValuePair<string, long>(playerId, DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
				groups[group.Id] = group;
				return GroupAnswer(group);
			}
		}

		/// <summary>
		/// The player joins (leaving any other krew) and the members hear it (108); a full krew answers
		/// 400 and its leader hears of the attempt (106).
		/// </summary>
		object JoinGroup(Request request)
		{
			string playerId = request.Query["id"];
			lock (state)
			{
				Group group = FindGroup(request);
				if (IsMember(group, playerId))
					return GroupAnswer(group);
				if (group.Members.Count >= group.Capacity)
				{
					SendGroupMessage(group.LeaderId, 106, playerId, group);
					throw new Refusal(400, "The group is full");
				}
				foreach (Group other in new List<Group>(groups.Values))
				{
					if (other != group && IsMember(other, playerId))
					{
						RemoveMember(other, playerId);
						SendGroupUpdated(other, playerId);
					}
				}
				group.Invites.Remove(playerId);
				foreach (KeyValuePair<string, long> member in group.Members)
					SendGroupMessage(member.Key, 108, playerId, group);
				group.Members.Add(new KeyValuePair<string, long>(playerId, DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
				return GroupAnswer(group);
			}
		}

		object RenameGroup(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				if (!IsMember(group, request.Query["id"]))
					throw new Refusal(403, "Not a member");
				group.Name = request.Query["name"] ?? group.Name;
				SendGroupUpdated(group, request.Query["id"]);
				return GroupAnswer(group);
			}
		}

		/// <summary>?invitee=: the invite is kept and sent to the invitee (107).</summary>
		object InviteToGroup(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				if (!IsMember(group, request.Query["id"]))
					throw new Refusal(403, "Not a member");
				string invitee = request.Query["invitee"];
				group.Invites[invitee] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				SendGroupMessage(invitee, 107, request.Query["id"], group);
				return GroupAnswer(group);
			}
		}

		/// <summary>
		/// ?invitee=: the invite is dropped; the invitee declining tells the leader (109), a member
		/// cancelling tells the invitee (110).
		/// </summary>
		object CancelGroupInvite(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				string invitee = request.Query["invitee"];
				group.Invites.Remove(invitee);
				if (request.Query["id"] == invitee)
					SendGroupMessage(group.LeaderId, 109, invitee, group);
				else
					SendGroupMessage(invitee, 110, request.Query["id"], group);
				return GroupAnswer(group);
			}
		}

		object LeaveGroup(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				RemoveMember(group, request.Query["id"]);
				SendGroupUpdated(group, request.Query["id"]);
				return new Dictionary<string, object>();
			}
		}

		/// <summary>The leader takes a member out; the member and the rest hear the group changed (100).</summary>
		object KickFromGroup(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				if (group.LeaderId != request.Query["id"])
					throw new Refusal(403, "Only the leader kicks");
				string kicked = request.Args["mid"];
				if (IsMember(group, kicked))
				{
					RemoveMember(group, kicked);
					SendGroupMessage(kicked, 100, request.Query["id"], group);
					SendGroupUpdated(group, request.Query["id"]);
				}
				return GroupAnswer(group);
			}
		}

		/// <summary>The player asks to be invited; the leader hears it (103).</summary>
		object RequestGroupInvite(Request request)
		{
			lock (state)
			{
				Group group = FindGroup(request);
				SendGroupMessage(group.LeaderId, 103, request.Query["id"], group);
				return GroupAnswer(group);
			}
		}

		/// <summary>
		/// The gig JSON: {"result": {"&lt;id&gt;": {"id", "project_name", "start_time", "progress",
		/// "members", "state", "active_tasks": {"&lt;taskId&gt;": {"options": [{"state", "owner"} x3]}}}}}.
		/// </summary>
		static object GigAnswer(Gig gig)
		{
			int progress = 0;
			Dictionary<string, object> active = new Dictionary<string, object>();
			foreach (string taskId in gig.ActiveTaskIds)
			{
				List<object> options = new List<object>();
				foreach (GigOption option in gig.Tasks[taskId])
				{
					options.Add(new Dictionary<string, object> { { "state", option.State }, { "owner", option.Owner } });
					if (option.State == "complete")
						progress += option.Reward;
				}
				active[taskId] = new Dictionary<string, object> { { "options", options } };
			}
			return new Dictionary<string, object>
			{
				{ "result", new Dictionary<string, object>
					{
						{ gig.Id, new Dictionary<string, object>
							{
								{ "id", gig.Id }, { "project_name", gig.ProjectName }, { "start_time", gig.StartTime }, { "progress", progress },
								{ "members", gig.Members }, { "state", gig.State }, { "active_tasks", active }
							}
						}
					}
				}
			};
		}

		Gig FindGig(Request request)
		{
			Gig gig;
			if (!gigs.TryGetValue(request.Args["gig"], out gig))
				throw new Refusal(404, "No gig " + request.Args["gig"]);
			return gig;
		}

		/// <summary>
		/// A task is complete when as many of its options are as its krew has members (all of them for
		/// a full krew): a member takes one option a task, so a krew of two finishes a task with two.
		/// </summary>
		bool IsTaskComplete(Gig gig, GigOption[] options)
		{
			Group group;
			int needed = groups.TryGetValue(gig.GroupId, out group) ? Math.Min(group.Members.Count, options.Length) : options.Length;
			return Array.FindAll(options, option => option.State == "complete").Length >= needed;
		}

		/// <summary>
		/// Tasks become active in their order while fewer than max_active_tasks active ones are
		/// unfinished; when every task is complete the gig is "complete" and its krew counts it.
		/// </summary>
		void UpdateGigTasks(Gig gig)
		{
			foreach (string taskId in gig.TaskIds)
			{
				if (gig.ActiveTaskIds.FindAll(id => !IsTaskComplete(gig, gig.Tasks[id])).Count >= gig.MaxActiveTasks)
					break;
				if (!gig.ActiveTaskIds.Contains(taskId))
					gig.ActiveTaskIds.Add(taskId);
			}
			if (gig.State != "complete" && gig.TaskIds.TrueForAll(id => IsTaskComplete(gig, gig.Tasks[id])))
			{
				gig.State = "complete";
				Group group;
				if (groups.TryGetValue(gig.GroupId, out group))
					group.Gigs++;
			}
		}

		object GetGig(Request request)
		{
			lock (state)
				return GigAnswer(FindGig(request));
		}

		/// <summary>
		/// {"gig_def": {"group_id", "project_name", "target", "duration", "max_active_tasks", "capacity",
		/// "tasks": {"&lt;taskId&gt;": {"option_rewards": [p0, p1, p2], "cooldown"}}}}: a gig started by the player.
		/// </summary>
		object CreateGig(Request request)
		{
			JsonElement definition = JsonSerializer.Deserialize<JsonElement>(request.Body).GetProperty("gig_def");
			Gig gig = new Gig
			{
				GroupId = definition.GetProperty("group_id").GetString(),
				ProjectName = definition.GetProperty("project_name").GetString(),
				StartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				MaxActiveTasks = definition.GetProperty("max_active_tasks").GetInt32()
			};
			gig.Members.Add(request.Query["id"]);
			foreach (JsonProperty task in definition.GetProperty("tasks").EnumerateObject())
			{
				List<GigOption> options = new List<GigOption>();
				foreach (JsonElement reward in task.Value.GetProperty("option_rewards").EnumerateArray())
					options.Add(new GigOption { Reward = reward.GetInt32() });
				gig.TaskIds.Add(task.Name);
				gig.Tasks[task.Name] = options.ToArray();
			}
			lock (state)
			{
				gig.Id = "gig" + (++lastGigId);
				UpdateGigTasks(gig);
				gigs[gig.Id] = gig;
				return GigAnswer(gig);
			}
		}

		object JoinGig(Request request)
		{
			lock (state)
			{
				Gig gig = FindGig(request);
				if (!gig.Members.Contains(request.Query["id"]))
					gig.Members.Add(request.Query["id"]);
				return GigAnswer(gig);
			}
		}

		GigOption FindGigOption(Gig gig, Request request)
		{
			GigOption[] options;
			int index;
			if (!gig.Tasks.TryGetValue(request.Args["task"], out options) || !int.TryParse(request.Args["option"], out index) || index < 0 || index >= options.Length)
				throw new Refusal(404, "No such task option");
			return options[index];
		}

		/// <summary>An unclaimed option of an active task becomes the player's; answers 400 once taken.</summary>
		object ClaimGigTask(Request request)
		{
			lock (state)
			{
				Gig gig = FindGig(request);
				GigOption option = FindGigOption(gig, request);
				if (option.State != "unclaimed" || !gig.ActiveTaskIds.Contains(request.Args["task"]))
					throw new Refusal(400, "The option is taken");
				option.State = "claimed";
				option.Owner = request.Query["id"];
				return GigAnswer(gig);
			}
		}

		/// <summary>The player's claimed option is complete; answers 400 for another's option.</summary>
		object CompleteGigTask(Request request)
		{
			lock (state)
			{
				Gig gig = FindGig(request);
				GigOption option = FindGigOption(gig, request);
				if (option.Owner != request.Query["id"])
					throw new Refusal(400, "Not the owner");
				option.State = "complete";
				UpdateGigTasks(gig);
				return GigAnswer(gig);
			}
		}

		#endregion

		#region Soft update

		/// <summary>The app version that is live, and the oldest one still allowed to play.</summary>
		string liveVersion = "0.0.0";
		string minVersion = "0.0.0";

		/// <summary>The update check's lists as the console offered them: the entries, by list.</summary>
		readonly Dictionary<string, List<object>> softUpdate = new Dictionary<string, List<object>>
		{
			{ "bundles", new List<object>() }, { "videos", new List<object>() }, { "level_packs", new List<object>() }, { "level_videos", new List<object>() }
		};

		const string SoftUpdateUsage = "version <live> [<min>] | offer <bundles|videos|level_packs|level_videos> <file> <version> [<background level> <immediate level> [restart]]";

		/// <summary>The folder whose files the offered entries name (GET /assets/&lt;file&gt;); none when null.</summary>
		public string AssetFolder { get; set; }

		/// <summary>
		/// A soft-update console line ("version", "offer": SoftUpdateUsage) done, answering what was
		/// set; null for another line. The caller holds the state.
		/// </summary>
		string SoftUpdateCommand(string[] words)
		{
			if (words[0] == "version" && (words.Length == 2 || words.Length == 3))
			{
				liveVersion = words[1];
				minVersion = words.Length == 3 ? words[2] : minVersion;
				return "live_version = " + liveVersion + ", min_version = " + minVersion;
			}
			int version, background = 0, immediate = 0;
			if (words[0] != "offer" || words.Length < 4 || words.Length > 7 || !softUpdate.ContainsKey(words[1]) || !int.TryParse(words[3], out version)
				|| (words.Length > 4 && !int.TryParse(words[4], out background)) || (words.Length > 5 && !int.TryParse(words[5], out immediate)))
				return null;
			Dictionary<string, object> entry = new Dictionary<string, object>
			{
				{ "url", BaseUrl + "/assets/" + words[2] }, { "version", version }, { "background_level", background },
				{ "immediate_level", immediate }, { "requires_restart", words.Length == 7 && words[6] == "restart" }
			};
			softUpdate[words[1]].Add(entry);
			return words[1] + " += " + JsonSerializer.Serialize(entry);
		}

		object[] Offered(string list)
		{
			lock (state)
				return softUpdate[list].ToArray();
		}

		/// <summary>An offered file, from the asset folder.</summary>
		object AssetFile(Request request)
		{
			string path = AssetFolder != null ? Path.Combine(AssetFolder, request.Args["file"]) : null;
			if (path == null || !File.Exists(path))
				throw new Refusal(404, "No asset " + request.Args["file"]);
			return File.ReadAllBytes(path);
		}

		#endregion

		#region HTTP

		void AddRoute(string method, string path, Handler answer)
		{
			routes.Add(new Route { Method = method, Segments = path.Trim('/').Split('/'), Answer = answer });
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					// Disposed: the listener stopped. Otherwise one connection failed (a client gone
					// mid-request): the others are still served.
					if (!listener.IsListening)
						return;
					continue;
				}
				Answer(context);
			}
		}

		void Answer(HttpListenerContext context)
		{
			string what = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
			int status = 200;
			object body;
			try
			{
				Request request = Read(context.Request);
				Route route = Find(request);
				if (route == null)
				{
					Console.Error.WriteLine("GameServer: no route for " + what);
					status = 404;
					body = Error(status, "Not Found", "No route for " + what);
				}
				else
				{
					body = route.Answer(request);
				}
			}
			catch (Refusal refusal)
			{
				status = refusal.Status;
				body = Error(status, "Refused", refusal.Message);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + what + " failed: " + e);
				status = 500;
				body = Error(status, "Internal Server Error", e.Message);
			}

			try
			{
				byte[] bytes = body as byte[] ?? JsonSerializer.SerializeToUtf8Bytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = body is byte[] ? "application/octet-stream" : "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + what + " could not be answered: " + e.Message);
			}
		}

		static Request Read(HttpListenerRequest http)
		{
			using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
			{
				return new Request
				{
					Method = http.HttpMethod,
					Path = http.Url.AbsolutePath,
					Query = http.QueryString,
					Body = reader.ReadToEnd()
				};
			}
		}

		/// <summary>
		/// The route for the request's method and path, with its path arguments put into the request.
		/// </summary>
		Route Find(Request request)
		{
			string[] segments = request.Path.Trim('/').Split('/');
			foreach (Route route in routes)
			{
				if (route.Method == request.Method && Match(route.Segments, segments, request.Args))
					return route;
				request.Args.Clear();
			}
			return null;
		}

		static bool Match(string[] pattern, string[] segments, Dictionary<string, string> args)
		{
			for (int i = 0; i < pattern.Length; i++)
			{
				string part = pattern[i];
				if (part.StartsWith("{*"))
				{
					if (i >= segments.Length)
						return false;
					args[part.Substring(2, part.Length - 3)] = Uri.UnescapeDataString(string.Join("/", segments, i, segments.Length - i));
					return true;
				}
				if (i >= segments.Length)
					return false;
				if (part.StartsWith("{"))
					args[part.Substring(1, part.Length - 2)] = Uri.UnescapeDataString(segments[i]);
				else if (part != segments[i])
					return false;
			}
			return pattern.Length == segments.Length;
		}

		/// <summary>
		/// The error body gtRequest logs: {"error": {"http_code_msg", "reason", "error_code"}}.
		/// </summary>
		static object Error(int code, string message, string reason)
		{
			return new Dictionary<string, object>
			{
				{ "error", new Dictionary<string, object> { { "http_code_msg", message }, { "reason", reason }, { "error_code", code } } }
			};
		}

		#endregion
	}
}
