/// <summary>
/// Definition of one hunt-and-peck: the scene it is in and the name of the target to find.
/// </summary>
public class gtHuntPeckDef
{
    public string SceneId { get; set; }

    public string TargetName { get; set; }
}
