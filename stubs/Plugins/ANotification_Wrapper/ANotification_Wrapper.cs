// Stand-in for the device's local notification service, reached through the game's Android wrapper.
// Nothing is ever shown: a scheduled notification is kept by name (a new one of the same name replaces
// it) with its text and the time it would fire, until it is cancelled; the player lists them (look).
using System;
using System.Collections.Generic;
using Plugins;

public class ANotification_Wrapper
{
	/// <summary>A notification waiting on the device: its name, text and firing time (Unix seconds).</summary>
	public class Scheduled
	{
		public string Name;
		public string Message;
		public long FireTime;
	}

	private static readonly ANotification_Wrapper instance = new ANotification_Wrapper();

	private readonly List<Scheduled> scheduled = new List<Scheduled>();

	public static ANotification_Wrapper Instance
	{
		get { return instance; }
	}

	/// <summary>The notifications waiting, in the order they were scheduled.</summary>
	public List<Scheduled> Pending
	{
		get { return new List<Scheduled>(scheduled); }
	}

	public void ScheduleNotification(string name, int delaySeconds, string message)
	{
		SdkLog.Call("ANotification.ScheduleNotification", name, delaySeconds, message);
		scheduled.RemoveAll(n => n.Name == name);
		scheduled.Add(new Scheduled { Name = name, Message = message, FireTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + delaySeconds });
	}

	public void CancelNotification(string name)
	{
		SdkLog.Call("ANotification.CancelNotification", name);
		scheduled.RemoveAll(n => n.Name == name);
	}
}
