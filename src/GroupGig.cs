/*
 * Plain data holders for a group gig and the tasks assigned to its members, with no behavior of
 * their own.
 */
using System.Collections.Generic;

public class GroupGig 
{
    public string GigId = string.Empty;
    public string State = string.Empty;
    public string ProjectName = string.Empty;
    public int StartTime;
    public int ProjectProgress;

    /// <summary>
    /// Every list starts empty rather than null, so callers can iterate or add without a null check
    /// unless the field is reassigned.
    /// </summary>
    public List<string> ActiveTasks = new List<string>();
    public List<string> Members = new List<string>();
    public List<AssignedTask> AssignedTasks = new List<AssignedTask>();
    public List<Friend> FriendInfos = new List<Friend>();
}

public class AssignedTask 
{
    public string TaskId = string.Empty;
    public string Member = string.Empty;
    public int OptionIndex;
    public bool Complete;
}
