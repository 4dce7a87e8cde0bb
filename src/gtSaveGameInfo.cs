using System.Collections.Generic;

/// <summary>
/// A save found on the server, as the save-found popup shows it: its meta data (player_id,
/// auth_code, save_time), the saved level and currencies as text, and the saved character.
/// </summary>
public class gtSaveGameInfo
{
    public Dictionary<string, object> meta = new Dictionary<string, object>();
    public string levelString = string.Empty;
    public string hardCurrencyString = string.Empty;
    public string softCurrencyString = string.Empty;
    public Friend charSummary;
}
