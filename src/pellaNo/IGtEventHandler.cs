/// <summary>
/// An object that owns a gtEventHandler, through which others add callbacks for the events it
/// raises (gtGameManager, and every game component through IGtComponent).
/// </summary>
public interface IGtEventHandler
{
	gtEventHandler EventHandler { get; }
}
