// Stand-in for Unity's engine types Animator and AnimatorStateInfo. There are no animation controllers, so
// the states follow the names the game uses: SetTrigger("OpenIdle") enters state "open_idle" (the trigger
// in snake case), Play(name) enters the state name; a state lasts StateSeconds of game time, then one not
// ending in "_idle" moves on to "<state>_idle" ("open" -> "open_idle", "close" -> "close_idle").
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string stateName;
		readonly float time;

		internal AnimatorStateInfo(string stateName, float normalizedTime)
		{
			this.stateName = stateName;
			time = normalizedTime;
		}

		public bool IsName(string name) { return name == stateName; }
		public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
		public float normalizedTime { get { return time; } }
	}

	public sealed class Animator : Behaviour
	{
		/// <summary>
		/// Game seconds one state lasts before it moves on.
		/// </summary>
		const float StateSeconds = 0.25f;

		string state = "";
		float stateStart;
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public static int StringToHash(string name)
		{
			// Unity hashes state names with CRC32; any stable hash serves the comparisons the game makes.
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void Play(string stateName) { Enter(stateName); }

		public void SetTrigger(string name) { Enter(SnakeCase(name)); }

		public void ResetTrigger(string name) { }

		public void SetBool(string name, bool value) { bools[name] = value; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float elapsed = (Time.time - stateStart) / StateSeconds;
			if (elapsed >= 1f && state.Length > 0 && !state.EndsWith("_idle"))
			{
				stateStart += StateSeconds;
				state = state + "_idle";
				elapsed = (Time.time - stateStart) / StateSeconds;
			}
			return new AnimatorStateInfo(state, elapsed);
		}

		void Enter(string stateName)
		{
			state = stateName ?? "";
			stateStart = Time.time;
		}

		static string SnakeCase(string name)
		{
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (char.IsUpper(c))
				{
					if (i > 0 && name[i - 1] != '_')
						s.Append('_');
					s.Append(char.ToLowerInvariant(c));
				}
				else
				{
					s.Append(c);
				}
			}
			return s.ToString();
		}
	}
}
