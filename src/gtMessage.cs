using System.Collections.Generic;

/// <summary>
/// A message from the server's message queue: its id, its type (1 currency gift, 10 item gift,
/// 100-110 group messages...), the sender's id and its data (the payload under "msg_data").
/// </summary>
public class gtMessage
{
    public string Id { get; set; }

    public uint MsgType { get; set; }

    public string FromUuid { get; set; }

    public Dictionary<string, object> MsgData { get; set; }
}
