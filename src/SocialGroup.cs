/*
 * Plain data classes for a group: its leader, member cap, gig count, members and invitations.
 */
using System.Collections.Generic;

public class SocialGroup
{
    public string Id = string.Empty;
    public string Name = string.Empty;
    public string LeaderId = string.Empty;
    public int MaxMembers;
    public int GigsCompleted;
    /// <summary>
    /// Unlike the string fields, both lists start null until assigned.
    /// </summary>
    public List<SocialGroupMember> Members;
    public List<SocialGroupInvite> Invitations;

    /// <summary>
    /// An exact, case-sensitive match, so an empty Id gives false.
    /// </summary>
    public bool IsNpc { get { return this.Id == "npc"; } }
}

public class SocialGroupMember
{
    public string FriendId = string.Empty;
    public int JoinedTime;
}

public class SocialGroupInvite
{
    public string FriendId = string.Empty;
    public int Timestamp;
    public bool Cancelled;
}
