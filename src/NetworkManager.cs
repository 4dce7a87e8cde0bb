/// <summary>
/// The game's network component (a core component): the server settings, request timeouts,
/// remote constants and asset updater of gtNetworkManager.
/// </summary>
public class NetworkManager : gtNetworkManager
{
}
