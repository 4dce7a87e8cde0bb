using System;

namespace pellaNo
{
	/// <summary>
	/// Game time: Unix seconds (UTC) plus a debug offset that the time-skip console commands add to.
	/// </summary>
	public class gtTime
	{
		public const int SECONDS_IN_DAY = 86400;

		static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		static long debugOffset;

		/// <summary>
		/// Seconds since 1970-01-01 UTC, plus the debug offset unless withoutDebugOffset (the
		/// console's raw time, from which settime measures the offset).
		/// </summary>
		public static uint SecondsSince1970(bool withoutDebugOffset = false)
		{
			long seconds = (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds + (withoutDebugOffset ? 0 : debugOffset);
			return seconds < 0 ? 0u : (uint)seconds;
		}

		/// <summary>
		/// Adds the given seconds (negative to go back) to the debug offset.
		/// </summary>
		public static void SetDebugOffset(int seconds)
		{
			debugOffset += seconds;
		}

		public static void ResetDebugOffset()
		{
			debugOffset = 0;
		}

		/// <summary>
		/// True when the current game time lies in [start, end].
		/// </summary>
		public static bool IsNowBetween(uint start, uint end)
		{
			uint now = SecondsSince1970();
			return now >= start && now <= end;
		}

		public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
		{
			return UnixEpoch.AddSeconds(unixTimeStamp);
		}
	}
}
